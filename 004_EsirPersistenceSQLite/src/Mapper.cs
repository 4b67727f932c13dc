/*
 * Converts between the SQLite entity models, the core invoice models and the API item, grid and
 * view models, with one overload per pair of types. Collection overloads return null for a null
 * source and otherwise pass each element to the single-item overload. Reading a stored invoice
 * therefore runs through the item, payment and tax overloads before their arrays are attached.
 * Lists of labels and of text lines are stored as single strings joined with ';' and are split
 * again when read. A null single input gives a null result throughout.
 */
using System.Linq;
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Core;
using Esir.Persistence.SQLite.Models;

namespace Esir.Persistence.SQLite;

public static class Mapper
{
    /// <summary>
    /// Splitting with RemoveEmptyEntries and TrimEntries drops blanks and surrounding spaces, so a
    /// stored Label of "A; E;;N" comes back as ["A","E","N"].
    /// </summary>
    public static Esir.Api.EsirItem Map(Esir.Persistence.SQLite.Models.EsirItem item)
    {
        return item == null ? null : new Esir.Api.EsirItem
        {
            Id = item.Id,
            Code = item.Code,
            Name = item.Name,
            Gtin = item.Gtin,
            MeasurementUnit = item.MeasurementUnit,
            ExternalId = item.ExternalId,
            Labels = item.Label.Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
            UnitPrice = item.UnitPrice
        };
    }

    /// <summary>
    /// Labels are joined with ';' without trimming, so ["A","E"] is stored as "A;E"; the overload
    /// above splits it the same way on the way back.
    /// </summary>
    public static Esir.Persistence.SQLite.Models.EsirItem Map(Esir.Api.EsirItem item)
    {
        return item == null
            ? null
            : new Esir.Persistence.SQLite.Models.EsirItem
            {
                Id = item.Id,
                Code = item.Code,
                Name = item.Name,
                Gtin = item.Gtin,
                MeasurementUnit = item.MeasurementUnit,
                Label = string.Join(';', item.Labels),
                UnitPrice = item.UnitPrice,
                ExternalId = item.ExternalId
            };;
    }

    /// <summary>
    /// Each label row becomes a core label object that carries only its text. The row's own Id and
    /// InvoiceItemId are not carried over, and neither is the item's Id, while InvoiceId is.
    /// </summary>
    public static Esir.Core.EsirInvoiceItem Map(Esir.Persistence.SQLite.Models.EsirInvoiceItem item)
    {
        if (item == null)
            return null;

        var labels = item.Labels.Select(x => new EsirInvoiceItemLabels()
            {
                 Label = x.Label,
            }).ToArray();
        
        return new Esir.Core.EsirInvoiceItem
        {
             InvoiceId = item.InvoiceId,
             Code = item.Code,
             Name = item.Name,
             Gtin = item.Gtin,
             MeasurementUnit = item.MeasurementUnit,
             Labels = labels,
             UnitPrice = item.UnitPrice,
             Quantity = item.Quantity,
             TotalAmount = item.TotalAmount
        };
    }
    
    /// <summary>
    /// Builds a new entity from a core invoice for storing. Only scalar fields are copied: Id is
    /// left at its default, and Items, Payments and Taxes are not assigned here. TextBefore and
    /// TextAfter are joined with ';', and a null array is stored as an empty string, so
    /// ["Thanks","Bye"] becomes "Thanks;Bye".
    /// </summary>
    public static Esir.Persistence.SQLite.Models.EsirInvoice Map(Esir.Core.EsirInvoice model)
    {
        if (model == null)
            return null;
        
        return new Esir.Persistence.SQLite.Models.EsirInvoice
        {
            VerificationUrl = model.VerificationUrl,
            AcceptLanguages = model.AcceptLanguages,
            Address = model.Address,
            BuyerCostCenterId = model.BuyerCostCenterId,
            BuyerId = model.BuyerId,
            Cashier = model.Cashier,
            LocationName = model.LocationName,
            City = model.City,
            DateTimeOfIssue = model.DateTimeOfIssue,
            EsirInvoiceNumber = model.EsirInvoiceNumber,
            ExternalInvoiceNumber = model.ExternalInvoiceNumber,
            ExternalRequestId = model.ExternalRequestId,
            InvoiceType = model.InvoiceType,
            OrganizationName = model.OrganizationName,
            ReferentDocumentDateTime = model.ReferentDocumentDateTime,
            ReferentDocumentNumber = model.ReferentDocumentNumber,
            RequestedBy = model.RequestedBy,
            RequestId = model.RequestId,
            SdcDateTime = model.SdcDateTime,
            SignedBy = model.SignedBy,
            Tin = model.Tin,
            TotalAmount = model.TotalAmount,
            TotalCounter = model.TotalCounter,
            TransactionType = model.TransactionType,
            TransactionTypeCounter = model.TransactionTypeCounter,
            TextBefore = model.TextBefore == null ? "" : string.Join(";", model.TextBefore),
            TextAfter = model.TextAfter == null ? "" : string.Join(";", model.TextAfter),
            AdvancedPaymentAmount = model.AdvancedPaymentAmount,
            TotalPaidAmount = model.TotalPaidAmount,
            AdvancedPaymentTaxAmount = model.AdvancedPaymentTaxAmount,
            Created = model.Created,
            IsVoucher = model.IsVoucher
        };
    }
    
    /// <summary>
    /// Rebuilds a core invoice from a stored entity, including its Id and counter extension. The
    /// text fields are split on ';' with no options, so empty entries are kept and "a;;b" gives
    /// three lines. Child lists go through the collection overloads, and the ?. keeps Items,
    /// Payment and TaxItems null whenever the entity's list is null.
    /// </summary>
    public static Esir.Core.EsirInvoice Map(Esir.Persistence.SQLite.Models.EsirInvoice model)
    {
        if (model == null)
            return null;

        var invoce = new Esir.Core.EsirInvoice
        {
            Id = model.Id,
            VerificationUrl = model.VerificationUrl,
            AcceptLanguages = model.AcceptLanguages,
            Address = model.Address,
            BuyerCostCenterId = model.BuyerCostCenterId,
            BuyerId = model.BuyerId,
            LocationName = model.LocationName,
            Cashier = model.Cashier,
            City = model.City,
            DateTimeOfIssue = model.DateTimeOfIssue,
            EsirInvoiceNumber = model.EsirInvoiceNumber,
            ExternalInvoiceNumber = model.ExternalInvoiceNumber,
            ExternalRequestId = model.ExternalRequestId,
            InvoiceType = model.InvoiceType,
            TotalPaidAmount = model.TotalPaidAmount,
            OrganizationName = model.OrganizationName,
            ReferentDocumentDateTime = model.ReferentDocumentDateTime,
            ReferentDocumentNumber = model.ReferentDocumentNumber,
            RequestedBy = model.RequestedBy,
            RequestId = model.RequestId,
            SdcDateTime = model.SdcDateTime,
            SignedBy = model.SignedBy,
            Tin = model.Tin,
            TotalAmount = model.TotalAmount,
            TotalCounter = model.TotalCounter,
            InvoiceCounterExtension = model.InvoiceCounterExtension,
            TransactionType = model.TransactionType,
            TransactionTypeCounter = model.TransactionTypeCounter,
            TextAfter = model.TextAfter.Split(';'),
            TextBefore = model.TextBefore.Split(';'),
            AdvancedPaymentAmount = model.AdvancedPaymentAmount,
            AdvancedPaymentTaxAmount = model.AdvancedPaymentTaxAmount,
            Items = Map(model.Items)?.ToArray(),
            Payment = Map(model.Payments)?.ToArray(),
            TaxItems = Map(model.Taxes)?.ToArray(),
            Created = model.Created,
            IsVoucher = model.IsVoucher,
        };

        return invoce;
    }

    /// <summary>
    /// Copies payments in source order; a null element becomes a null entry through the private
    /// overload rather than being skipped.
    /// </summary>
    public static IEnumerable<EsirInvoicePayments>? Map(IEnumerable<EsirInvoicePayment>? payments)
    {
        if (payments == null)
            return null;

        List<EsirInvoicePayments> p = new List<EsirInvoicePayments>();
        foreach (var item in payments)
        {
            p.Add(Map(item));
        }

        return p;
    }
    
    /// <summary>
    /// Follows the same pattern as the payment list: order is kept and null elements become null
    /// entries.
    /// </summary>
    public static IEnumerable<EsirInvoiceTaxes>? Map(IEnumerable<EsirInvoiceTax>? taxes)
    {
        if (taxes == null)
            return null;

        List<EsirInvoiceTaxes> p = new List<EsirInvoiceTaxes>();
        foreach (var item in taxes)
        {
            p.Add(Map(item));
        }

        return p;
    }

    /// <summary>
    /// Copies the amount, invoice link and payment type; the entity's own Id is not carried over.
    /// </summary>
    private static EsirInvoicePayments? Map(EsirInvoicePayment? model)
    {
        if (model == null)
            return null;

        return new EsirInvoicePayments
        {
            Amount = model.Amount,
            InvoiceId = model.InvoiceId,
            PaymentType = model.PaymentType
        };
    }
    
    /// <summary>
    /// Renames the entity's Tax-prefixed fields to the core names, so TaxRate becomes Rate and
    /// TaxAmount becomes Amount; Id is not carried over.
    /// </summary>
    private static EsirInvoiceTaxes? Map(EsirInvoiceTax? model)
    {
        if (model == null)
            return null;

        return new EsirInvoiceTaxes
        {
            Amount = model.TaxAmount,
            InvoiceId = model.InvoiceId,
            CategoryName = model.TaxCategoryName,
            CategoryType = model.TaxCategoryType,
            Label = model.TaxLabel,
            Rate = model.TaxRate,
            
        };
    }

    /// <summary>
    /// Used by the invoice read path above. Each element goes through the single-item overload, so
    /// a null element becomes a null entry.
    /// </summary>
    public static IEnumerable<Esir.Core.EsirInvoiceItem>? Map(IEnumerable<Esir.Persistence.SQLite.Models.EsirInvoiceItem>? items)
    {
        if (items == null)
            return null;

        var result = new List<Esir.Core.EsirInvoiceItem>();
        foreach (var item in items)
        {
            result.Add(Map(item));
        }

        return result;
    }
    
    /// <summary>
    /// Builds grid rows with the same label splitting as the single-item map, plus CodeName, which
    /// joins code and name with a space. Code "A12" and Name "Milk" give "A12 Milk", and because
    /// string concatenation treats null as empty, a null Code gives " Milk".
    /// </summary>
    public static IEnumerable<Esir.Api.EsirItemGrid>? Map(IEnumerable<Esir.Persistence.SQLite.Models.EsirItem>? items)
    {
        if (items == null)
            return null;

        var result = new List<Esir.Api.EsirItemGrid>();
        foreach (var item in items)
        {
            result.Add(new Esir.Api.EsirItemGrid()
            {

                Id = item.Id,
                Code = item.Code,
                Name = item.Name,
                Gtin = item.Gtin,
                MeasurementUnit = item.MeasurementUnit,
                ExternalId = item.ExternalId,
                Labels = item.Label.Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                UnitPrice = item.UnitPrice,
                CodeName = item.Code + " " + item.Name
            });
        }

        return result;
    }

    /// <summary>
    /// Flattens a stored invoice into the API view. Unlike the core read path, it leaves out items
    /// and taxes and turns payments into named payment-type rows through Mapp. Text fields are
    /// split on ';' the same way, keeping empty entries.
    /// </summary>
    public static Esir.Api.EsirInvoiceView EsirInvoiceViewMapper(Esir.Persistence.SQLite.Models.EsirInvoice model)
    {
        return model == null ? null : new EsirInvoiceView
        {
            Id = model.Id,
            VerificationUrl = model.VerificationUrl,
            Address = model.Address,
            BuyerCostCenterId = model.BuyerCostCenterId,
            BuyerId = model.BuyerId,
            RequestId = model.RequestId,
            InvoiceType = model.InvoiceType,
            TransactionType = model.TransactionType,
            Cashier = model.Cashier,
            City = model.City,
            DateTimeOfIssue = model.DateTimeOfIssue,
            EsirInvoiceNumber = model.EsirInvoiceNumber,
            OrganizationName = model.OrganizationName,
            ReferentDocumentDateTime = model.ReferentDocumentDateTime,
            ReferentDocumentNumber = model.ReferentDocumentNumber,
            RequestedBy = model.RequestedBy,
            SdcDateTime = model.SdcDateTime,
            SignedBy = model.SignedBy,
            Tin = model.Tin,
            TotalAmount = model.TotalAmount,
            TotalCounter = model.TotalCounter,
            InvoiceCounterExtension = model.InvoiceCounterExtension,
            TransactionTypeCounter = model.TransactionTypeCounter,
            TextAfter = model.TextAfter.Split(';'),
            TextBefore = model.TextBefore.Split(';'),
            AdvancedPaymentAmount = model.AdvancedPaymentAmount,
            AdvancedPaymentTaxAmount = model.AdvancedPaymentTaxAmount,
            IsVoucher = model.IsVoucher,
            PaymentTypes=Mapp(model.Payments)
        };
    }
    /// <summary>
    /// Returns null for a null list. Each payment becomes a row holding its Id, its amount and a
    /// display name taken from PaymentTypeEnumWrapper.
    /// </summary>
    public static List<EsirPaymentType> Mapp(IEnumerable<Esir.Persistence.SQLite.Models.EsirInvoicePayment> payments)
    {
        if (payments == null)
            return null;
        var result = new List<EsirPaymentType>();
        foreach (var item in payments)
        {
            // A null element ends the loop and returns a new empty list, so rows already gathered
            // are dropped: [p1, null, p2] gives an empty list, not one holding p1.
            if (item == null) return new List<EsirPaymentType>(); ;
            result.Add(new EsirPaymentType()
            {
                Id = item.Id,
                Name =new PaymentTypeEnumWrapper(item.PaymentType).PaymentTypeText,
                Value = item.Amount
            });
        }

        return result;
    }

    /// <summary>
    /// Maps a list of stored invoices to views in order; null elements become null views.
    /// </summary>
    public static IEnumerable<EsirInvoiceView>? Map(IEnumerable<Esir.Persistence.SQLite.Models.EsirInvoice>? items)
    {
        if (items == null)
            return null;

        var result = new List<EsirInvoiceView>();
        foreach (var item in items)
        {
            result.Add(EsirInvoiceViewMapper(item));
        }

        return result;
    }

    /// <summary>
    /// Out-parameter form for full core invoices. A null source sets the result to null; otherwise
    /// each entity goes through the core read map, so its items, payments and taxes are mapped as
    /// well.
    /// </summary>
    public static void Map(
        IEnumerable<Esir.Persistence.SQLite.Models.EsirInvoice>? invoices,
        out List<Esir.Core.EsirInvoice>? esirInvoices)
    {
        if (invoices == null)
            esirInvoices = null;
        else
        {
            esirInvoices = new List<Esir.Core.EsirInvoice>();
            foreach (var item in invoices)
            {
                esirInvoices.Add(Map(item));
            }
        }
    }



    #region Esir.Api Mapper

    /// <summary>
    /// Turns the payment rows of an issue request into core payments. The cast converts the row's
    /// PaymentType to the enum, and an enum cast keeps values that match no named member. InvoiceId
    /// stays at its default, and the result is an array, empty for an empty list.
    /// </summary>
    public static EsirInvoicePayments[]? Map(List<IssuePaymentTypesGrid>? payments)
    {
        if (payments == null)
            return null;
        var data = new List<EsirInvoicePayments>();
        foreach (var payment in payments)
        {
            var invoicePayment = new EsirInvoicePayments()
            {
                Amount = payment.Amount,
                PaymentType = (PaymentType)payment.PaymentType
            };
            data.Add(invoicePayment);
        }

        return data.ToArray();
    }

    /// <summary>
    /// Copies the tax rows of an issue request, renaming TaxAmount to Amount and the other
    /// Tax-prefixed fields likewise. InvoiceId stays at its default; an empty list gives an empty
    /// array and a null list gives null.
    /// </summary>
    public static EsirInvoiceTaxes[]? Map(List<IssueTaxRatesGrid>? taxes)
    {
        if (taxes == null)
            return null;
        var data = new List<EsirInvoiceTaxes>();
        foreach (var taxRate in taxes)
        {
            var invoiceTax = new EsirInvoiceTaxes()
            {
                Amount = taxRate.TaxAmount,
                CategoryName = taxRate.TaxCategoryName,
                CategoryType = taxRate.TaxCategoryType,
                Label = taxRate.TaxLabel,
                Rate = taxRate.TaxRate
            };
            data.Add(invoiceTax);
        }

        return data.ToArray();
    }

    #endregion
}
