/*
 * Collects parsed item fields by item position and then turns them into an ImportItems request,
 * gathering every missing or unparsable field before failing with one exception that lists them
 * all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esir.Api;

namespace Esir.Core;

internal class ImportItemsDoc
{
    public IReadOnlyList<IReadOnlyDictionary<Token, string>> Items { get => _Items; }

    private List<Dictionary<Token, string>> _Items = new List<Dictionary<Token, string>>();

    /// <summary>
    /// An index at or past Count appends a new item at the end rather than at that index, so
    /// indexes must arrive in order without gaps: on an empty list, index 2 becomes item 0. For an
    /// existing item, TryAdd keeps the first value and ignores repeats of a field.
    /// </summary>
    public void AddItemField(int index, Token field, string value)
    {
        if (_Items.Count <= index)
        {
            _Items.Add(new Dictionary<Token, string>() { { field, value } });
        }
        else
        {
            _Items[index].TryAdd(field, value);
        }
    }

    internal ImportItems CreateRequest()
    {
        List<string> errors = new List<string>();

        var request = new ImportItems();

        CreateItems(request, errors);

        if (errors.Any())
        {
            // All errors are joined with semicolons into a single plain Exception, and no request
            // is returned.
            throw new Exception("One or more errors found while creating request: " + string.Join(";", errors));
        }

        return request;
    }

    private void CreateItems(ImportItems request, List<string> errors)
    {
        if (_Items.Count == 0)
        {
            errors.Add("No items found");
            return;
        }

        List<EsirItem> items = new List<EsirItem>();

        for (int i = 0; i < _Items.Count; i++)
        {
            var src = _Items[i];
            var dest = new EsirItem();
            string value;

            // When a field is missing, TryGetValue leaves value null, so the error reads like
            // Item1 ItemName: with nothing after the colon; item numbers are 1-based.
            if (src.TryGetValue(Token.ItemName, out value))
            {
                dest.Name = value;
            }
            else
            {
                errors.Add($"Item{i + 1} {nameof(Token.ItemName)}:{value}");
            }

            if (src.TryGetValue(Token.ItemCode, out value))
            {
                dest.Code = value;
            }
            else
            {
                errors.Add($"Item{i + 1} {nameof(Token.ItemCode)}:{value}");
            }

            if (src.TryGetValue(Token.ItemUnit, out value))
            {
                dest.MeasurementUnit = value;
            }
            else
            {
                errors.Add($"Item{i + 1} {nameof(Token.ItemUnit)}:{value}");
            }

            // Gtin and ExternalId are optional; name, code, unit, price and labels are required.
            if (src.TryGetValue(Token.ItemGtin, out value))
            {
                dest.Gtin = value;
            }

            if (src.TryGetValue(Token.ItemExternalId, out value))
            {
                dest.ExternalId = value;
            }

            // A price that is present but fails ParseDecimal is reported with its raw text, e.g.
            // Item2 ItemPrice:abc.
            if (src.TryGetValue(Token.ItemPrice, out value) && Parser.ParseDecimal(value, out decimal priceValue))
            {
                dest.UnitPrice = priceValue;
            }
            else
            {
                errors.Add($"Item{i + 1} {nameof(Token.ItemPrice)}:{value}");
            }

            if (src.TryGetValue(Token.ItemLabels, out value))
            {
                // Labels are split on commas, with entries trimmed and empties dropped: " a, ,b "
                // gives a and b.
                dest.Labels = value?.Trim()?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
            else
            {
                errors.Add($"Item{i + 1} {nameof(Token.ItemLabels)}:{value}");
            }

            items.Add(dest);
        }

        request.Items = items.ToArray();
    }
}
