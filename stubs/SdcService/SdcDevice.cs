// Stands in for the outside fiscal signing device (SDC): its PIN state, counters, tax rates and
// the signing of invoices; counters and signed invoices are kept in the StateFile when one is set.
// No keys and no encryption: signature fields stay null.
using System.Buffers.Text;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Esir.Api.Sdc;

namespace SdcService;

public class SdcDevice
{
    private const int _Width = 40;
    private static readonly CultureInfo _Culture = new("sr-Latn-RS");
    private readonly SdcSettings _Settings;
    private readonly JsonSerializerOptions _JsonOptions;
    private readonly object _Lock = new();
    private readonly SdcState _State = new();
    private bool _IsPinRequired = true;
    private int _PinTriesLeft;

    public SdcDevice(SdcSettings settings, JsonSerializerOptions jsonOptions)
    {
        _Settings = settings;
        _JsonOptions = jsonOptions;
        _PinTriesLeft = settings.PinTries;
        if (!string.IsNullOrEmpty(settings.StateFile) && File.Exists(StateFile))
        {
            _State = JsonSerializer.Deserialize<SdcState>(File.ReadAllText(StateFile))!;
        }
    }

    private string StateFile => Path.Combine(AppContext.BaseDirectory, _Settings.StateFile);

    /// <summary>The newest group already in force.</summary>
    public TaxRateGroup CurrentTaxRates =>
        _Settings.TaxRateGroups.Where(g => g.ValidFrom <= DateTime.Now).MaxBy(g => g.ValidFrom)!;

    /// <summary>
    /// Only the PIN flag, last invoice number, UID and tax rates are filled in, so any other fields
    /// of the response keep their defaults, while a real device also reports its status codes and
    /// clock time.
    /// </summary>
    public GetStatusResponse GetStatus()
    {
        lock (_Lock)
        {
            return new GetStatusResponse
            {
                IsPinRequired = _IsPinRequired,
                LastInvoiceNumber = _State.LastInvoiceNumber,
                Uid = _Settings.Uid,
                CurrentTaxRates = CurrentTaxRates,
                AllTaxRates = _Settings.TaxRateGroups
            };
        }
    }

    /// <summary>
    /// Answers a card status code: 0100 right PIN, 2100 wrong PIN, 2110 locked after the tries are
    /// used up, 2806 not four digits.
    /// </summary>
    public string VerifyPin(string body)
    {
        var pin = body.Trim();
        if (pin.Length >= 2 && pin[0] == '"' && pin[^1] == '"')
        {
            pin = pin[1..^1];
        }
        lock (_Lock)
        {
            if (_PinTriesLeft <= 0)
            {
                return "2110";
            }
            if (!Regex.IsMatch(pin, "^[0-9]{4}$"))
            {
                return "2806";
            }
            if (pin == _Settings.Pin)
            {
                _IsPinRequired = false;
                _PinTriesLeft = _Settings.PinTries;
                return "0100";
            }
            return --_PinTriesLeft <= 0 ? "2110" : "2100";
        }
    }

    public string? GetSigned(string requestId)
    {
        lock (_Lock)
        {
            return _State.SignedByRequestId.GetValueOrDefault(requestId);
        }
    }

    public string Error(string message, string property, string error) =>
        JsonSerializer.Serialize(new ErrorResponse { Message = message, ModelState = [new ErrorDetail(property, error)] }, _JsonOptions);

    /// <summary>Signs one invoice; answers the HTTP status and the JSON body.</summary>
    public (int StatusCode, string Json) Sign(string requestId, string body)
    {
        lock (_Lock)
        {
            if (_IsPinRequired)
            {
                return (400, Error("PIN required", "pin", "1500"));
            }
            SignInvoice? invoice;
            try
            {
                invoice = JsonSerializer.Deserialize<SignInvoice>(body, _JsonOptions);
            }
            catch (JsonException ex)
            {
                return (400, Error("Neispravan zahtev", ex.Path ?? "invoice", ex.Message));
            }
            if (invoice == null)
            {
                return (400, Error("Prazan zahtev", "invoice", "Prazan zahtev"));
            }
            if (_State.SignedByRequestId.TryGetValue(requestId, out var stored))
            {
                return (200, stored);
            }

            var group = CurrentTaxRates;
            var rates = group.TaxCategories
                .SelectMany(c => c.TaxRates.Select(r => (Category: c, Rate: r)))
                .ToDictionary(x => x.Rate.Label);
            var errors = Validate(invoice, requestId, rates.Keys.ToHashSet());
            if (errors.Count > 0)
            {
                var modelState = errors.GroupBy(e => e.Property)
                    .Select(g => new ErrorDetail(g.Key, g.Select(e => e.Error).ToArray())).ToArray();
                return (400, JsonSerializer.Serialize(new ErrorResponse { Message = errors[0].Error, ModelState = modelState }, _JsonOptions));
            }

            var taxes = new Dictionary<string, decimal>();
            foreach (var item in invoice.Items!)
            {
                var used = item.Labels!.Distinct().Select(l => rates[l]).ToList();
                decimal SumRates(TaxCategoryType type) => used.Where(u => u.Category.CategoryType == type).Sum(u => u.Rate.Rate);
                var gross = item.TotalAmount - SumRates(TaxCategoryType.AmountPerQuantity) * item.Quantity;
                var net = (gross - gross * SumRates(TaxCategoryType.TaxOnTotal) / 100) / (1 + SumRates(TaxCategoryType.TaxOnNet) / 100);
                foreach (var (category, rate) in used)
                {
                    var tax = category.CategoryType switch
                    {
                        TaxCategoryType.AmountPerQuantity => rate.Rate * item.Quantity,
                        TaxCategoryType.TaxOnTotal => gross * rate.Rate / 100,
                        _ => net * rate.Rate / 100
                    };
                    taxes[rate.Label] = taxes.GetValueOrDefault(rate.Label) + tax;
                }
            }

            var now = DateTimeOffset.Now;
            var extension = $"{invoice.InvoiceType.ToString()[0]}{invoice.TransactionType.ToString()[0]}";
            var typeCounter = _State.TypeCounters[extension] = _State.TypeCounters.GetValueOrDefault(extension) + 1;
            var response = new SignInvoiceResponse
            {
                RequestedBy = _Settings.Uid,
                SignedBy = _Settings.Uid,
                SdcDateTime = now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture),
                InvoiceCounterExtension = extension,
                TotalCounter = ++_State.TotalCounter,
                TransactionTypeCounter = typeCounter,
                TotalAmount = invoice.Items!.Sum(i => i.TotalAmount),
                TaxItems = taxes.Keys.Select(l => rates[l])
                    .OrderBy(x => x.Category.OrderId).ThenBy(x => x.Rate.Label, StringComparer.Ordinal)
                    .Select(x => new SignInvoiceTaxItem
                    {
                        Label = x.Rate.Label,
                        CategoryName = x.Category.Name,
                        CategoryType = (int)x.Category.CategoryType,
                        Rate = x.Rate.Rate,
                        Amount = Math.Round(taxes[x.Rate.Label], 4, MidpointRounding.AwayFromZero) + 0.0000m
                    }).ToArray(),
                BusinessName = _Settings.BusinessName,
                LocationName = _Settings.LocationName,
                Address = _Settings.Address,
                Tin = _Settings.Tin,
                District = _Settings.District,
                TaxGroupRevision = group.GroupId,
                Mrc = _Settings.Mrc,
                Messages = "Success"
            };
            // The link carries only the plain counters, invoice and transaction type, amount and
            // time from VerificationData. A real device also puts encrypted data and a signature
            // into it, so a verification service cannot check links made here.
            response.VerificationUrl = _Settings.VerificationBaseUrl + "?vl=" + VerificationData(response, invoice, now);
            if (invoice.Options?.OmitTextualRepresentation != "1")
            {
                response.Journal = Journal(invoice, response, now);
            }

            var json = JsonSerializer.Serialize(response, _JsonOptions);
            _State.SignedByRequestId[requestId] = json;
            _State.LastInvoiceNumber = response.InvoiceNumber;
            if (!string.IsNullOrEmpty(_Settings.StateFile))
            {
                File.WriteAllText(StateFile, JsonSerializer.Serialize(_State));
            }
            return (200, json);
        }
    }

    private static List<(string Property, string Error)> Validate(SignInvoice invoice, string requestId, HashSet<string> labels)
    {
        var errors = new List<(string Property, string Error)>();
        if (requestId.Length is 0 or > 32)
        {
            errors.Add(("requestId", "RequestId mora imati od 1 do 32 znaka"));
        }
        if (invoice.Items is not { Length: > 0 })
        {
            errors.Add(("items", "Račun nema stavki"));
        }
        for (var i = 0; i < (invoice.Items?.Length ?? 0); i++)
        {
            var item = invoice.Items![i];
            if (string.IsNullOrWhiteSpace(item.Name)) errors.Add(($"items[{i}].name", "Naziv stavke je obavezan"));
            if (item.Quantity < 0) errors.Add(($"items[{i}].quantity", "Količina ne sme biti negativna"));
            if (item.UnitPrice < 0) errors.Add(($"items[{i}].unitPrice", "Cena ne sme biti negativna"));
            if (item.TotalAmount < 0) errors.Add(($"items[{i}].totalAmount", "Ukupan iznos ne sme biti negativan"));
            if (item.Labels is not { Length: > 0 }) errors.Add(($"items[{i}].labels", "Stavka nema poresku oznaku"));
            foreach (var label in item.Labels ?? [])
            {
                if (!labels.Contains(label)) errors.Add(($"items[{i}].labels", $"Nepoznata poreska oznaka '{label}'"));
            }
        }
        if (invoice.Payment is not { Length: > 0 })
        {
            errors.Add(("payment", "Račun nema plaćanja"));
        }
        if (invoice.TransactionType == TransactionType.Refund && string.IsNullOrWhiteSpace(invoice.ReferentDocumentNumber))
        {
            errors.Add(("referentDocumentNumber", "Refundacija zahteva broj referentnog dokumenta"));
        }
        return errors;
    }

    /// <summary>The invoice data the verification URL carries, base64url-encoded.</summary>
    private static string VerificationData(SignInvoiceResponse response, SignInvoice invoice, DateTimeOffset now)
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write((byte)3);
            writer.Write(Encoding.ASCII.GetBytes(response.RequestedBy));
            writer.Write(Encoding.ASCII.GetBytes(response.SignedBy));
            writer.Write(response.TotalCounter);
            writer.Write(response.TransactionTypeCounter);
            writer.Write((byte)invoice.InvoiceType);
            writer.Write((byte)invoice.TransactionType);
            writer.Write((long)(response.TotalAmount * 10000));
            writer.Write(now.ToUnixTimeMilliseconds());
        }
        return Base64Url.EncodeToString(stream.ToArray());
    }

    private static string Journal(SignInvoice invoice, SignInvoiceResponse response, DateTimeOffset now)
    {
        var fiscal = invoice.InvoiceType is InvoiceType.Normal or InvoiceType.Advance;
        var sign = invoice.TransactionType == TransactionType.Refund ? -1 : 1;
        var lines = new List<string> { Center(fiscal ? " FISKALNI RAČUN " : " OVO NIJE FISKALNI RAČUN ", '=') };
        lines.Add(Pair("PIB:", response.Tin));
        lines.AddRange([response.BusinessName, response.LocationName, response.Address, response.District]);
        lines.Add(Pair("Kasir:", invoice.Cashier));
        if (!string.IsNullOrEmpty(invoice.BuyerId)) lines.Add(Pair("ID kupca:", invoice.BuyerId));
        if (!string.IsNullOrEmpty(invoice.ReferentDocumentNumber)) lines.Add(Pair("Ref. dokument:", invoice.ReferentDocumentNumber));
        lines.Add(Pair("ESIR broj:", invoice.InvoiceNumber));
        lines.Add(Pair("ESIR vreme:", (invoice.DateAndTimeOfIssue ?? now.LocalDateTime).ToString("dd.MM.yyyy. HH:mm:ss")));
        var kind = invoice.InvoiceType switch
        {
            InvoiceType.ProForma => "PREDRAČUN", InvoiceType.Copy => "KOPIJA",
            InvoiceType.Training => "OBUKA", InvoiceType.Advance => "AVANS", _ => "PROMET"
        };
        lines.Add(Center($" {kind} {(sign < 0 ? "REFUNDACIJA" : "PRODAJA")} ", '-'));
        lines.Add("Artikli");
        lines.Add(new string('=', _Width));
        lines.Add(Pair("Naziv   Cena", "Kol.      Ukupno"));
        foreach (var item in invoice.Items!)
        {
            lines.Add($"{item.Name} ({string.Join(", ", item.Labels!)})");
            lines.Add(Pair(Money(item.UnitPrice), $"{item.Quantity.ToString(_Culture)}  {Money(sign * item.TotalAmount),12}"));
        }
        lines.Add(new string('-', _Width));
        lines.Add(Pair("Ukupan iznos:", Money(sign * response.TotalAmount)));
        foreach (var payment in invoice.Payment!)
        {
            lines.Add(Pair(PaymentName(payment.PaymentType) + ":", Money(sign * payment.Amount)));
        }
        lines.Add(new string('=', _Width));
        lines.Add(Pair("Oznaka   Ime      Stopa", "Porez"));
        foreach (var tax in response.TaxItems)
        {
            lines.Add(Pair($"{tax.Label,-8} {tax.CategoryName,-8} {tax.Rate.ToString("N2", _Culture)}%", Money(sign * tax.Amount)));
        }
        lines.Add(new string('-', _Width));
        lines.Add(Pair("Ukupan iznos poreza:", Money(sign * response.TaxItems.Sum(t => Math.Round(t.Amount, 2, MidpointRounding.AwayFromZero)))));
        lines.Add(new string('=', _Width));
        lines.Add(Pair("PFR vreme:", now.ToString("dd.MM.yyyy. HH:mm:ss")));
        lines.Add(Pair("PFR br.rač:", response.InvoiceNumber));
        lines.Add(Pair("Brojač računa:", response.InvoiceCounter));
        lines.Add(new string('=', _Width));
        lines.Add(Center(fiscal ? " KRAJ FISKALNOG RAČUNA " : " OVO NIJE FISKALNI RAČUN ", '='));
        return string.Join("\r\n", lines);
    }

    private static string Money(decimal value) => value.ToString("N2", _Culture);

    private static string Pair(string left, string? right) =>
        left + (right ?? "").PadLeft(Math.Max(1, _Width - left.Length));

    private static string Center(string text, char fill) =>
        text.PadLeft((_Width + text.Length) / 2, fill).PadRight(_Width, fill);

    private static string PaymentName(PaymentType type) => type switch
    {
        PaymentType.Cash => "Gotovina", PaymentType.Card => "Platna kartica", PaymentType.Check => "Ček",
        PaymentType.WireTransfer => "Prenos na račun", PaymentType.Voucher => "Vaučer",
        PaymentType.MobileMoney => "Instant plaćanje", _ => "Drugo bezgotovinsko plaćanje"
    };
}
