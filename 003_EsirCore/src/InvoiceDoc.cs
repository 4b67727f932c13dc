/*
 * Collects the raw text fields of one invoice as the parser reads them, then turns them into an
 * IssueInvoiceRequest. The parser fills a header map, one field map per item and per payment, and
 * the text lines before and after, and only then calls CreateRequest. CreateRequest runs the
 * header, item and payment builders in turn against one shared error list. Each builder trims or
 * parses values, records every field that is missing or fails to parse, and keeps going, so a
 * single exception at the end lists every problem instead of only the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esir.Api;
using Esir.Api.Sdc;

namespace Esir.Core;

internal class InvoiceDoc
{
	/// <summary>
	/// Raw header values keyed by token; Add in AddHeaderField throws if the same token arrives
	/// twice.
	/// </summary>
	private Dictionary<Token, string> _Header = new();
	/// <summary>
	/// One field map per invoice item, in the order the items first received a field.
	/// </summary>
	private List<Dictionary<Token, string>> _Items = new();
	private List<Dictionary<Token, string>> _Payments = new();
	private List<string> _TextBefore = new();
	private List<string> _TextAfter = new();
	public IReadOnlyDictionary<Token, string> Header => _Header;
	public IReadOnlyList<IReadOnlyDictionary<Token, string>> Items => _Items;
	public IReadOnlyList<IReadOnlyDictionary<Token, string>> Payments => _Payments;
	public void AddHeaderField(Token field, string value)
	{
		_Header.Add(field, value);
	}
	/// <summary>
	/// A new map is appended rather than stored at index, so positions match indices only while
	/// each index first appears in ascending order with no gaps. A repeated field for an existing
	/// item keeps its first value, because TryAdd ignores the duplicate.
	/// </summary>
	public void AddItemField(int index, Token field, string value)
	{
		if (_Items.Count <= index)
		{
			_Items.Add(
				new Dictionary<Token, string>
				{
					{field, value }
				});
		}
		else
		{
			_Items[index].TryAdd(field, value);
		}
	}
	/// <summary>
	/// Same append-or-TryAdd rules as AddItemField, applied to payment entries.
	/// </summary>
	public void AddPaymentField(int index, Token field, string value)
	{
		if (_Payments.Count <= index)
		{
			_Payments.Add(
				new Dictionary<Token, string>
				{
					{field, value }
				});
		}
		else
		{
			_Payments[index].TryAdd(field, value);
		}
	}

	/// <summary>
	/// Runs every builder against one shared error list, and throws only after all of them have
	/// run, with every entry joined by ';', for example 'InvoiceType:abc;No payments found'.
	/// Request id and accept languages are trimmed here and, like other optional header fields,
	/// left unset when absent.
	/// </summary>
	internal IssueInvoiceRequest CreateRequest()
	{
		var errors = new List<string>();

		IssueInvoiceRequest request = new IssueInvoiceRequest();
		if (_Header.TryGetValue(Token.RequestId, out var value))
		{
			request.RequestId = value?.Trim();
		}
		if (_Header.TryGetValue(Token.AcceptLanguages, out value))
		{
			request.AcceptLanguages = value?.Trim();
		}
		CreateHeader(request, errors);
		CreateItems(request, errors);
		CreatePayments(request, errors);
		// Text lines are copied as given, with no trimming; an invoice without text sections gets
		// empty arrays.
		request.TextBefore = _TextBefore.ToArray();
		request.TextAfter = _TextAfter.ToArray();
		if (errors.Any())
		{
			throw new Exception("One or more errors found while creating request: " + string.Join(";", errors));
		}
		return request;
	}
	/// <summary>
	/// Plain text fields are trimmed and copied when present. Amounts and the issue time are set
	/// only when they parse, so a bad value there is quietly left unset. Invoice type and
	/// transaction type are required, and any failure on them is recorded.
	/// </summary>
	private void CreateHeader(IssueInvoiceRequest issueInvoiceRequest, List<string> errors)
	{
		if (_Header.TryGetValue(Token.BuyerCostCenterId, out var value))
		{
			issueInvoiceRequest.BuyerCostCenterId = value?.Trim();
		}
		if (_Header.TryGetValue(Token.BuyerId, out value))
		{
			issueInvoiceRequest.BuyerId = value?.Trim();
		}
		if (_Header.TryGetValue(Token.CachierId, out value))
		{
			issueInvoiceRequest.Cashier = value?.Trim();
		}
		if (_Header.TryGetValue(Token.InvoiceNumber, out value))
		{
			issueInvoiceRequest.InvoiceNumber = value?.Trim();
		}
		if (_Header.TryGetValue(Token.RefDocNumber, out value))
		{
			issueInvoiceRequest.ReferentDocumentNumber = value?.Trim();
		}
		if (_Header.TryGetValue(Token.AdvPaymentAmount, out value) && Parser.ParseDecimal(value, out var advanceAmountValue))
		{
			issueInvoiceRequest.AdvancedPaymentAmount = advanceAmountValue;
		}
		if (_Header.TryGetValue(Token.AdvPaymentTaxAmount, out value) && Parser.ParseDecimal(value, out var advanceTaxAmountValue))
		{
			issueInvoiceRequest.AdvancedPaymentTaxAmount = advanceTaxAmountValue;
		}
		// When the key is absent, TryGetValue leaves value null, so the error reads 'InvoiceType:'
		// with nothing after the colon; otherwise it shows the text that failed to parse.
		if (_Header.TryGetValue(Token.InvoiceType, out value) && Parser.ParseEnum<InvoiceType>(value, out var invoiceType))
		{
			issueInvoiceRequest.InvoiceType = invoiceType;
		}
		else
		{
			errors.Add($"{Token.InvoiceType}:{value}");
		}
		if (_Header.TryGetValue(Token.TransactionType, out value) && Parser.ParseEnum<TransactionType>(value, out var transactionType))
		{
			issueInvoiceRequest.TransactionType = transactionType;
		}
		else
		{
			errors.Add($"{Token.TransactionType}:{value}");
		}
		// ParseDateTime treats a blank value as success with null, so a blank issue time sets the
		// property to null rather than reporting an error.
		if (_Header.TryGetValue(Token.PosDateTime, out value) && Parser.ParseDateTime(value, out var invoiceIssueDateTime))
		{
			issueInvoiceRequest.DateAndTimeOfIssue = invoiceIssueDateTime;
		}
		if (_Header.TryGetValue(Token.TotalPaidAmount, out value) && Parser.ParseDecimal(value, out var invoiceTotalAmount))
		{
			issueInvoiceRequest.TotalPaidAmount = invoiceTotalAmount;
		}
		// Unlike the issue time, a reference date that is present but not in the expected format
		// is an error; when it is absent it stays unset, and when it is blank it becomes null.
		if (_Header.TryGetValue(Token.RefDocDateTime, out value))
		{
			if (Parser.ParseDateTime(value, out var refDocDT))
			{
				issueInvoiceRequest.ReferentDocumentDT = refDocDT;
			}
			else
			{
				errors.Add($"{Token.RefDocDateTime}:{value}");
			}
		}
	}
	/// <summary>
	/// Having no items adds a single error and leaves Items unset. Each item is still built when
	/// some of its fields fail, so all per-item errors, numbered from 1, are reported together.
	/// </summary>
	private void CreateItems(IssueInvoiceRequest issueInvoiceRequest, List<string> errors)
	{
		if (_Items.Count == 0)
		{
			errors.Add($"No items found");
			return;
		}
		var items = new List<InvoiceItem>();
		for (int i = 0; i < _Items.Count; i++)
		{
			var itemFields = _Items[i];
			var item = new InvoiceItem();
			// Name, code and unit are required but copied untrimmed; GTIN is optional.
			if (itemFields.TryGetValue(Token.ItemName, out var itemValue))
			{
				item.Name = itemValue;
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemName}:{itemValue}");
			}
			if (itemFields.TryGetValue(Token.ItemCode, out itemValue))
			{
				item.Code = itemValue;
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemCode}:{itemValue}");
			}
			if (itemFields.TryGetValue(Token.ItemUnit, out itemValue))
			{
				item.MeasurementUnit = itemValue;
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemUnit}:{itemValue}");
			}
			if (itemFields.TryGetValue(Token.ItemGtin, out itemValue))
			{
				item.Gtin = itemValue;
			}
			// Quantity, price and total must be present and parse as invariant decimals; a blank
			// value fails too, since ParseDecimal rejects it.
			if (itemFields.TryGetValue(Token.ItemQuantity, out itemValue) && Parser.ParseDecimal(itemValue, out var quantity))
			{
				item.Quantity = quantity;
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemQuantity}:{itemValue}");
			}
			if (itemFields.TryGetValue(Token.ItemPrice, out itemValue) && Parser.ParseDecimal(itemValue, out var unitPrice))
			{
				item.UnitPrice = unitPrice;
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemPrice}:{itemValue}");
			}
			if (itemFields.TryGetValue(Token.ItemTotalAmount, out itemValue) && Parser.ParseDecimal(itemValue, out var totalAmount))
			{
				item.TotalAmount = totalAmount;
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemTotalAmount}:{itemValue}");
			}
			// The labels key is required but its value may be blank: ' A, ,B ' yields the two
			// labels A and B, and a blank value gives an empty array.
			if (itemFields.TryGetValue(Token.ItemLabels, out itemValue))
			{
				item.Labels = itemValue?.Trim()?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
			}
			else
			{
				errors.Add($"Item{i + 1} {Token.ItemLabels}:{itemValue}");
			}
			items.Add(item);
		}
		issueInvoiceRequest.Items = items.ToArray();
	}
    /// <summary>
    /// Follows the same pattern as CreateItems: having no payments is one error, and each payment
    /// needs a parseable amount and a PaymentType name, matched without regard to case.
    /// </summary>
    private void CreatePayments(IssueInvoiceRequest issueInvoiceRequest, List<string> errors)
    {
        if (_Payments.Count == 0)
        {
            errors.Add($"No payments found");
            return;
        }
        var payments = new List<SignInvoicePayment>();
        for (int i = 0; i < _Payments.Count; i++)
        {
            var paymentFileds = _Payments[i];
            var payment = new SignInvoicePayment();
            if (paymentFileds.TryGetValue(Token.PaymentAmount, out var payValue) && Parser.ParseDecimal(payValue, out var amount))
            {
                payment.Amount = amount;
            }
            else
            {
                errors.Add($"Payment{i + 1} {Token.PaymentAmount}:{payValue}");
            }
            if (paymentFileds.TryGetValue(Token.PaymentType, out payValue) && Parser.ParseEnum<PaymentType>(payValue, out var paymentType))
            {
                payment.PaymentType = paymentType;
            }
            else
            {
                errors.Add($"{Token.PaymentType}:{payValue}");
            }
            payments.Add(payment);
        }
        issueInvoiceRequest.Payment = payments.ToArray();
    }
	/// <summary>
	/// Lines are appended, so repeated calls accumulate in call order.
	/// </summary>
	internal void AddTextAfter(List<string> text)
    {
        _TextAfter.AddRange(text);
    }
	internal void AddTextBefore(List<string> text)
    {
        _TextBefore.AddRange(text);
    }
}
