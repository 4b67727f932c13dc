/*
 * Converts invoice items, tax rate groups, settings, stored invoices and payments between the API
 * shapes and the Esir shapes. Every method is static and stateless, and each builds new objects
 * and copies fields across. The tax rate group mapping runs both ways: towards the Esir shape each
 * rate gets a running RateId, and on the way back RateId is left out. MapToEsirInvoicePreview
 * builds an invoice preview by calling the item, tax and payment mappers below it. The item,
 * settings and TaxRateGroup[] mappers expect non-null input; the others return null when given
 * null.
 */
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Api.Taxes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Esir.Core
{
    /// <summary>
    /// Its overloads are told apart only by parameter type, so a call picks its mapper by the
    /// static type of its argument.
    /// </summary>
    public static class Mapper
    {
        /// <summary>
        /// Copies the six fields an item needs for signing, one to one, with no conversion; the
        /// sequence overload further down calls this once per item.
        /// </summary>
        public static SignInvoiceItem Map(InvoiceItem invoiceItem)
        {
            var mapped = new SignInvoiceItem
            {
                Gtin = invoiceItem.Gtin,
                Labels = invoiceItem.Labels,
                Name = invoiceItem.Name,
                Quantity = invoiceItem.Quantity,
                TotalAmount = invoiceItem.TotalAmount,
                UnitPrice = invoiceItem.UnitPrice
            };

            return mapped;
        }

        /// <summary>
        /// Rebuilds the group, category and rate tree as Esir objects of the same shape, index for
        /// index. A null TaxCategories or TaxRates throws when its Length is read.
        /// </summary>
        public static EsirTaxRateGroup[] Map(TaxRateGroup[] taxRateGroups)
        {
            var mappedTaxRateGroups = new EsirTaxRateGroup[taxRateGroups.Length];
            // This counter starts at 1 and is never reset inside the loops, so RateIds run across
            // all groups and categories in the order they are visited. For example, group one has
            // categories with 2 and 1 rates and group two has one rate: they get RateIds 1, 2, 3
            // and then 4.
            int rateIds = 1;
            for (int i = 0; i < taxRateGroups.Length; i++)
            {
                mappedTaxRateGroups[i] = new EsirTaxRateGroup
                {
                    GroupId = taxRateGroups[i].GroupId,
                    ValidFrom = taxRateGroups[i].ValidFrom,
                    TaxCategories = new EsirTaxCategory[taxRateGroups[i].TaxCategories.Length]
                };
                for (int j = 0; j < taxRateGroups[i].TaxCategories.Length; j++)
                {
                    mappedTaxRateGroups[i].TaxCategories[j] = new EsirTaxCategory
                    {
                        CategoryId = taxRateGroups[i].TaxCategories[j].CategoryId,
                        Name = taxRateGroups[i].TaxCategories[j].Name,
                        OrderId = taxRateGroups[i].TaxCategories[j].OrderId,
                        Type = taxRateGroups[i].TaxCategories[j].CategoryType,
                        TaxRates = new EsirTaxRate[taxRateGroups[i].TaxCategories[j].TaxRates.Length]
                    };
                    for (int k = 0; k < taxRateGroups[i].TaxCategories[j].TaxRates.Length; k++)
                    {
                        // The post-increment stores the current counter value and then bumps it,
                        // so the first rate visited gets 1.
                        mappedTaxRateGroups[i].TaxCategories[j].TaxRates[k] = new EsirTaxRate
                        {
                            Label = taxRateGroups[i].TaxCategories[j].TaxRates[k].Label,
                            Rate = taxRateGroups[i].TaxCategories[j].TaxRates[k].Rate,
                            RateId = rateIds++
                        };
                    }
                }

            }
            return mappedTaxRateGroups;
        }

        /// <summary>
        /// Turns Esir groups back into API groups of the same shape; TaxRate gets only Label and
        /// Rate. ElementAt reads by position and, on a sequence that is not a list, walks from the
        /// start on each call. The sequence must therefore give the same order on every pass. An
        /// empty sequence gives an empty array.
        /// </summary>
        public static IEnumerable<TaxRateGroup> Map(IEnumerable<EsirTaxRateGroup> esirTaxRateGroups)
        {
            if (esirTaxRateGroups == null)
            {
                return null;
            }
            var length = esirTaxRateGroups.Count();
            var mappedTaxRateGroups = new TaxRateGroup[length];
            for (var i = 0; i < length; i++)
            {
                // The category count is taken once per group. The categories are then read with an
                // indexer, so TaxCategories must support [j].
                var taxCategoryCount = esirTaxRateGroups.ElementAt(i).TaxCategories.Count();
                mappedTaxRateGroups[i] = new TaxRateGroup
                {
                    GroupId = esirTaxRateGroups.ElementAt(i).GroupId,
                    ValidFrom = esirTaxRateGroups.ElementAt(i).ValidFrom,
                    TaxCategories = new TaxCategory[taxCategoryCount]
                };
                for (var j = 0; j < taxCategoryCount; j++)
                {
                    var taxRatesCount = esirTaxRateGroups.ElementAt(i).TaxCategories[j].TaxRates.Count();
                    mappedTaxRateGroups[i].TaxCategories[j] = new TaxCategory
                    {
                        Name = esirTaxRateGroups.ElementAt(i).TaxCategories[j].Name,
                        CategoryId = esirTaxRateGroups.ElementAt(i).TaxCategories[j].CategoryId,
                        CategoryType = esirTaxRateGroups.ElementAt(i).TaxCategories[j].Type,
                        OrderId = esirTaxRateGroups.ElementAt(i).TaxCategories[j].OrderId,
                        TaxRates = new TaxRate[taxRatesCount]
                    };
                    // No RateId is set, so the numbering from the array overload does not survive
                    // a round trip.
                    for(var k = 0; k < taxRatesCount; k++)
                    {
                        mappedTaxRateGroups[i].TaxCategories[j].TaxRates[k] = new TaxRate
                        {
                            Label = esirTaxRateGroups.ElementAt(i).TaxCategories[j].TaxRates[k].Label,
                            Rate = esirTaxRateGroups.ElementAt(i).TaxCategories[j].TaxRates[k].Rate,
                        };
                    }
                }

            }
            return mappedTaxRateGroups;
        }

        /// <summary>
        /// The single-group form of the sequence overload above, with the same field pairing; null
        /// in gives null out.
        /// </summary>
        public static TaxRateGroup Map(EsirTaxRateGroup EsirtaxRateGroup)
        {
            if (EsirtaxRateGroup == null)
            {
                return null;
            }

            var mappedTaxRateGroups = new TaxRateGroup();

            mappedTaxRateGroups.GroupId = EsirtaxRateGroup.GroupId;
            mappedTaxRateGroups.ValidFrom = EsirtaxRateGroup.ValidFrom;
            mappedTaxRateGroups.TaxCategories = new TaxCategory[EsirtaxRateGroup.TaxCategories.Count()];

            // Count() is evaluated again in the loop condition each time round. The bound still
            // equals the array length set just above, because the categories are not changed here.
            for (var j = 0; j < EsirtaxRateGroup.TaxCategories.Count(); j++)
            {
                var taxRatesCount = EsirtaxRateGroup.TaxCategories[j].TaxRates.Count();
                mappedTaxRateGroups.TaxCategories[j] = new TaxCategory
                {
                    CategoryId = EsirtaxRateGroup.TaxCategories[j].CategoryId,
                    CategoryType = EsirtaxRateGroup.TaxCategories[j].Type,
                    Name = EsirtaxRateGroup.TaxCategories[j].Name,
                    OrderId = EsirtaxRateGroup.TaxCategories[j].OrderId
                };
                // The rates array is attached after the category is built rather than in its
                // initializer. The rate loop below then fills it by index.
                mappedTaxRateGroups.TaxCategories[j].TaxRates = new TaxRate[taxRatesCount];
                for (var k = 0; k < taxRatesCount; k++)
                {
                    mappedTaxRateGroups.TaxCategories[j].TaxRates[k] = new TaxRate
                    {
                        Label = EsirtaxRateGroup.TaxCategories[j].TaxRates[k].Label,
                        Rate = EsirtaxRateGroup.TaxCategories[j].TaxRates[k].Rate,
                    };
                }
            }

            return mappedTaxRateGroups;
        }

        /// <summary>
        /// Copies the stored settings model into the API settings object field by field, with no
        /// defaults or checks. A null dbSettings throws at the first property read.
        /// </summary>
        internal static Esir.Api.EsirSettings Map(Models.EsirSettings dbSettings)
        {
            var esirSettings = new Esir.Api.EsirSettings()
            {
                FileModeEnabled = dbSettings.FileModeEnabled,
                FileProcessingInterval = dbSettings.FileProcessingInterval,
                InputFolder = dbSettings.InputFolder,
                OutputFolder = dbSettings.OutputFolder,
                LogLevel = dbSettings.LogLevel,
                LogPath = dbSettings.LogPath,
                Port = dbSettings.Port,
                SdcServiceHost = dbSettings.SdcServiceHost,
                SdcServicePort = dbSettings.SdcServicePort,
                PrintingServiceHost = dbSettings.PrintingServiceHost,
                PrintingServicePort = dbSettings.PrintingServicePort,
                VsdcCertificateThumb = dbSettings.VsdcCertificateThumb,
                SdcType = dbSettings.SdcType,
                VsdcServiceUrl = dbSettings.VsdcServiceUrl,
                VsdcPac = dbSettings.VsdcPac,
                PrinterName = dbSettings.PrinterName,
                PrinterType = dbSettings.PrinterType,
                TextBefore = dbSettings.TextBefore,
                TextAfter = dbSettings.TextAfter,
                UseTemplate = dbSettings.UseTemplate,
                AutoCashDrawerKickOut = dbSettings.AutoCashDrawerKickOut,
                AppendCodeToEsirItemName = dbSettings.AppendCodeToEsirItemName
            };
            return esirSettings;
        }

        /// <summary>
        /// Builds the whole list at once by calling the single-item overload for each item. Empty
        /// input gives an empty list; null input throws in the foreach.
        /// </summary>
        public static IEnumerable<SignInvoiceItem> Map(IEnumerable<InvoiceItem> items)
        {
            List<SignInvoiceItem> mappedItems = new();
            foreach (var item in items)
            {
                mappedItems.Add(Mapper.Map(item));
            }

            return mappedItems;
        }

        /// <summary>
        /// Builds a preview from a stored invoice. Items, tax items and payments go through their
        /// own mappers, so a null collection there becomes a null property on the preview rather
        /// than an error.
        /// </summary>
        public static EsirInvoicePreview MapToEsirInvoicePreview(EsirInvoice esirInvoice)
        {
            if (esirInvoice == null)
            {
                return null;
            }
            var mappedPreview = new EsirInvoicePreview();
            mappedPreview.Id = esirInvoice.Id;
            mappedPreview.GridItems = Map(esirInvoice.Items);
            mappedPreview.TaxRates = Map(esirInvoice.TaxItems);
            // This uses the grid mapper, which adds a display name for each payment, not the
            // SignInvoicePayment overload at the end of the class.
            mappedPreview.PaymentMethods = MapToSignInvoicePayment(esirInvoice.Payment);
            mappedPreview.InvoiceType = esirInvoice.InvoiceType;
            mappedPreview.Address = esirInvoice.Address;
            mappedPreview.AdvancedPaymentAmount = esirInvoice.AdvancedPaymentAmount;
            mappedPreview.AdvancedPaymentTaxAmount = esirInvoice.AdvancedPaymentTaxAmount;
            mappedPreview.BuyerId = esirInvoice.BuyerId;
            mappedPreview.Cashier = esirInvoice.Cashier;
            mappedPreview.City = esirInvoice.City;
            mappedPreview.DateTimeOfIssue = esirInvoice.DateTimeOfIssue;
            mappedPreview.LocationName = esirInvoice.LocationName;
            mappedPreview.RequestedBy = esirInvoice.RequestedBy;
            mappedPreview.TotalAmount = esirInvoice.TotalAmount;
            mappedPreview.BuyerCostCenterId = esirInvoice.BuyerCostCenterId;
            mappedPreview.Tin = esirInvoice.Tin;
            mappedPreview.OrganizationName = esirInvoice.OrganizationName;
            mappedPreview.TransactionTypeCounter = esirInvoice.TransactionTypeCounter;
            // The readable text comes from wrapping the transaction type; the raw TransactionType
            // value is copied as well, a few lines down.
            mappedPreview.TransactionTypeText = new TransactionTypeEnumWrapper(esirInvoice.TransactionType).TransactionTypeText;
            mappedPreview.EsirInvoiceNumber = esirInvoice.EsirInvoiceNumber;
            mappedPreview.SdcDateTime = esirInvoice.SdcDateTime;
            mappedPreview.ReferentDocumentNumber = esirInvoice.ReferentDocumentNumber;
            mappedPreview.VerificationUrl = esirInvoice.VerificationUrl;
            mappedPreview.InvoiceType = esirInvoice.InvoiceType;
            mappedPreview.TransactionType = esirInvoice.TransactionType;
            mappedPreview.TextAfter = esirInvoice.TextAfter;
            mappedPreview.TextBefore = esirInvoice.TextBefore;
            mappedPreview.SignedBy = esirInvoice.SignedBy;
            mappedPreview.TotalCounter = esirInvoice.TotalCounter;
            mappedPreview.ReferentDocumentDateTime = esirInvoice.ReferentDocumentDateTime;
            mappedPreview.InvoiceCounterExtension = esirInvoice.InvoiceCounterExtension;
            mappedPreview.AdvancedPaymentAmount = esirInvoice.AdvancedPaymentAmount;
            mappedPreview.AdvancedPaymentTaxAmount = esirInvoice.AdvancedPaymentTaxAmount;
            return mappedPreview;
        }

        /// <summary>
        /// Flattens each stored item into a grid row. The label objects become just their Label
        /// strings, so labels "A" and "B" give the array ["A", "B"]. An item whose Labels is null
        /// makes Select throw.
        /// </summary>
        public static List<EsirItemGrid> Map(IEnumerable<EsirInvoiceItem> esirInvoiceItems)
        {
            if (esirInvoiceItems == null)
            {
                return null;
            }
            var mappedItems = new List<EsirItemGrid>();
            foreach (var item in esirInvoiceItems)
            {
                mappedItems.Add(new EsirItemGrid
                {
                    Code = item.Code,
                    Gtin = item.Gtin,
                    InvoiceId = item.InvoiceId,
                    MeasurementUnit = item.MeasurementUnit,
                    Name = item.Name,
                    Quantity = item.Quantity,
                    TotalAmount = item.TotalAmount,
                    UnitPrice = item.UnitPrice,
                    Labels = item.Labels.Select(label => label.Label).ToArray()
                });
            }
            return mappedItems;
        }

        /// <summary>
        /// Renames tax fields for the grid, for example Amount to TaxAmount and Label to TaxLabel;
        /// the values are not changed.
        /// </summary>
        public static List<IssueTaxRatesGrid> Map(IEnumerable<EsirInvoiceTaxes> esirInvoiceTaxes)
        {
            if (esirInvoiceTaxes == null)
            {
                return null;
            }
            var mappedTaxes = new List<IssueTaxRatesGrid>();
            foreach (var item in esirInvoiceTaxes)
            {
                mappedTaxes.Add(new IssueTaxRatesGrid
                {
                    TaxAmount = item.Amount,
                    TaxCategoryName = item.CategoryName,
                    TaxLabel = item.Label,
                    TaxRate = item.Rate,
                    TaxCategoryType = item.CategoryType
                });
            }
            return mappedTaxes;
        }

        /// <summary>
        /// Each payment becomes a grid row. PaymentType is cast to int, and Name holds the display
        /// text that PaymentTypeEnumWrapper gives for the same type.
        /// </summary>
        public static List<IssuePaymentTypesGrid> MapToSignInvoicePayment(IEnumerable<EsirInvoicePayments> invoicePayments)
        {
            if (invoicePayments == null)
            {
                return null;
            }
            var mappedPayment = new List<IssuePaymentTypesGrid>();
            foreach (var item in invoicePayments)
            {
                mappedPayment.Add(new IssuePaymentTypesGrid
                {
                    Amount = item.Amount,
                    PaymentType = (int)item.PaymentType,
                    Name = new PaymentTypeEnumWrapper(item.PaymentType).PaymentTypeText
                });
            }
            return mappedPayment;
        }

        /// <summary>
        /// Unlike the grid mapper above, this keeps PaymentType in its own type and adds no name,
        /// giving the payment list used for signing.
        /// </summary>
        public static List<SignInvoicePayment> Map(EsirInvoicePayments[] esirInvoicePayments)
        {
            if (esirInvoicePayments == null)
            {
                return null;
            }
            var mappedPayment = new List<SignInvoicePayment>();
            foreach (var item in esirInvoicePayments)
            {
                mappedPayment.Add(new SignInvoicePayment
                {
                    Amount = item.Amount,
                    PaymentType = item.PaymentType
                });
            }
            return mappedPayment;
        }
    }
}
