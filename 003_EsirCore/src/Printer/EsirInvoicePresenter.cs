/*
 * Turns one EsirInvoice into an EsirInvoicePrint model for printing, built once in the constructor
 * and read back through Data. Init copies header fields, reformats dates into the "dd.MM.yyyy.
 * HH:mm:ss" print pattern and picks title and banner texts from the invoice and transaction types.
 * Helper methods convert the item, payment and tax arrays into print lists and sum the rounded
 * totals. Null arrays give empty lists and zero sums.
 */
using Esir.Api;
using Esir.Api.Sdc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Esir.Core.Printer
{
    internal class EsirInvoicePresenter
    {
        private EsirInvoicePrint _EsirInvoicePrint;
        /// <summary>
        /// When true, each printed item name is the item name, a space and the item code. InitItems
        /// reads it while the model is being built.
        /// </summary>
        private bool _AppendCodeToEsirItemName;

        /// <summary>
        /// Fiscal invoices get different start and end banners. Every other invoice prints this
        /// same non-fiscal text at both ends.
        /// </summary>
        private readonly string NOT_FISCAL_INVOICE_TEXT = "OVO NIJE FISKALNI RAČUN";
        private readonly string FISCAL_INVOICE_TEXT = "FISKALNI RAČUN";
        private readonly string FISCAL_INVOICE_END_TEXT = "KRAJ FISKALNOG RAČUNA";

        public EsirInvoicePrint Data
        {
            get
            {
                return _EsirInvoicePrint;
            }
        }

        public EsirInvoicePresenter(EsirInvoice invoice, bool appendCodeToEsirItemName)
        {
            // The flag has to be stored before Init runs, because InitItems reads it during Init.
            // If these two lines were swapped, names would print without codes.
            this._AppendCodeToEsirItemName = appendCodeToEsirItemName;
            Init(invoice);
        }

        private void Init(EsirInvoice esirInvoice)
        {
            // Only Normal and Advance invoices count as fiscal. ProForma, Copy and Training get
            // the non-fiscal banners.
            var fiscal = esirInvoice.InvoiceType == InvoiceType.Normal || esirInvoice.InvoiceType == InvoiceType.Advance;

            var sdcDateTime = esirInvoice.SdcDateTime;
            // When the SDC time string parses, it is rewritten in the print pattern. Otherwise the
            // raw string is printed unchanged.
            if (DateTime.TryParse(esirInvoice.SdcDateTime, out var temp))
            {
                sdcDateTime = temp.ToString("dd.MM.yyyy. HH:mm:ss");
            }

            // BuyerIdVisible is true for every refund, and for a sale only when BuyerId is
            // non-empty. BuyerCostCenterIdVisible also needs a Normal sale. SetTitle runs inside
            // this initializer, so an unlisted invoice or transaction type throws here and no
            // model is built.
            _EsirInvoicePrint = new EsirInvoicePrint
            {
                EsirNumber = EsirInfo.EsirNumber,
                InvoiceCounterExtension = esirInvoice.InvoiceCounterExtension,
                RequestedBy = esirInvoice.RequestedBy,
                SignedBy = esirInvoice.SignedBy,
                TotalAmount = esirInvoice.TotalAmount,
                TotalCounter = esirInvoice.TotalCounter,
                TransactionTypeCounter = esirInvoice.TransactionTypeCounter,
                DateTimeOfIssue = esirInvoice.DateTimeOfIssue == null ? null : esirInvoice.DateTimeOfIssue.Value.ToString("dd.MM.yyyy. HH:mm:ss"),
                AdvancedPaymentAmount = esirInvoice.AdvancedPaymentAmount,
                AdvancedPaymentTaxAmount = esirInvoice.AdvancedPaymentTaxAmount,
                OrganizationName = esirInvoice.OrganizationName,
                LocationName = esirInvoice.LocationName,
                Tin = esirInvoice.Tin,
                Address = esirInvoice.Address,
                City = esirInvoice.City,
                Cashier = esirInvoice.Cashier,
                SdcDateTime = sdcDateTime,
                TextBefore = String.Join("\r\n", esirInvoice.TextBefore),
                TextAfter = String.Join("\r\n", esirInvoice.TextAfter),
                Title = SetTitle(esirInvoice.InvoiceType, esirInvoice.TransactionType),
                VerificationUrl = esirInvoice.VerificationUrl,
                IsFiscalInvoice = fiscal,
                StartInvoiceText = fiscal ? FISCAL_INVOICE_TEXT : NOT_FISCAL_INVOICE_TEXT,
                EndInvoiceText = fiscal ? FISCAL_INVOICE_END_TEXT : NOT_FISCAL_INVOICE_TEXT,
                BuyerCostCenterId = esirInvoice.BuyerCostCenterId,
                BuyerCostCenterIdVisible = !String.IsNullOrEmpty(esirInvoice.BuyerCostCenterId) && esirInvoice.InvoiceType == InvoiceType.Normal && esirInvoice.TransactionType == TransactionType.Sale,
                BuyerId = esirInvoice.BuyerId,
                BuyerIdVisible = (!String.IsNullOrEmpty(esirInvoice.BuyerId) && esirInvoice.TransactionType != TransactionType.Refund) || esirInvoice.TransactionType == TransactionType.Refund,
                Items = InitItems(esirInvoice.TransactionType, esirInvoice.Items),
                Payments = InitPayments(esirInvoice.Payment),
                Taxes = InitTaxes(esirInvoice.TaxItems),
                TotalTaxAmount = CalculateTaxAmount(esirInvoice.TaxItems),
                BuyerSignatureVisible = SetBuyerSignatureVisible(esirInvoice),
                ReferentDocumentDateTime = esirInvoice.ReferentDocumentDateTime == null ? null : esirInvoice.ReferentDocumentDateTime.Value.ToString("dd.MM.yyyy. HH:mm:ss"),
                ReferentDocumentNumber = esirInvoice.ReferentDocumentNumber,
                TotalReturnAmount = CalculateTotalReturnAmount(esirInvoice),
                IsSale = esirInvoice.TransactionType == TransactionType.Sale
            };
        }

        /// <summary>
        /// A buyer signature line appears only on a copy of a refund that has at least one cash
        /// payment. A null Payment array compares as not true and gives false.
        /// </summary>
        private bool SetBuyerSignatureVisible(EsirInvoice esirInvoice)
        {
            if (esirInvoice.InvoiceType == InvoiceType.Copy && esirInvoice.TransactionType == TransactionType.Refund)
            {
                return esirInvoice.Payment?.Any(x => x.PaymentType == PaymentType.Cash) == true;
            }
            return false;
        }

        /// <summary>
        /// Computes the amount to return as paid minus item totals, and adds the advance except on
        /// refunds. Example: advance 100, payments 50, items 120 gives 100 + 50 - 120 = 30. The
        /// item totals come from the original invoice, so the sign flip done in InitItems does not
        /// affect them.
        /// </summary>
        private decimal CalculateTotalReturnAmount(EsirInvoice esirInvoice)
        {
            if (esirInvoice.AdvancedPaymentAmount != null && esirInvoice.TransactionType != TransactionType.Refund)
            {
                return esirInvoice.AdvancedPaymentAmount.Value + CalculatePaidAmount(esirInvoice.Payment) - CalculateItemsAmount(esirInvoice.Items);
            }

            return CalculatePaidAmount(esirInvoice.Payment) - CalculateItemsAmount(esirInvoice.Items);
        }

        private string SetTitle(InvoiceType invoiceType, TransactionType transactionType)
        {
            // Builds the title as "prefix - suffix". For example, Copy with Refund gives "KOPIJA -
            // REFUNDACIJA". Any type not listed throws NotImplementedException.
            string prefix = invoiceType switch
            {
                InvoiceType.Normal => "PROMET",
                InvoiceType.ProForma => "PREDRAČUN",
                InvoiceType.Copy => "KOPIJA",
                InvoiceType.Training => "OBUKA",
                InvoiceType.Advance => "AVANS",
                _ => throw new NotImplementedException()
            };

            string sufix = transactionType switch
            {
                TransactionType.Sale => "PRODAJA",
                TransactionType.Refund => "REFUNDACIJA",
                _ => throw new NotImplementedException()
            };

            return prefix + " - " + sufix;
        }

        /// <summary>
        /// Sums the payment amounts, each passed through RoundToDecimals(2) before it is added.
        /// Null payments give 0.
        /// </summary>
        private decimal CalculatePaidAmount(EsirInvoicePayments[] payments)
        {
            decimal amount = 0;
            if (payments == null)
            {
                return amount;
            }
            foreach (var payment in payments)
            {
                amount += payment.Amount.RoundToDecimals(2);
            }
            return amount;
        }

        private decimal CalculateItemsAmount(EsirInvoiceItem[] items)
        {
            decimal amount = 0;
            if (items == null)
            {
                return amount;
            }
            foreach (var item in items)
            {
                amount += item.TotalAmount.RoundToDecimals(2);
            }
            return amount;
        }

        /// <summary>
        /// Adds up the tax amounts after RoundToDecimals(2), while InitTaxes passes the unrounded
        /// amounts on. The printed total can therefore differ from a plain sum of the printed rows.
        /// </summary>
        private decimal CalculateTaxAmount(EsirInvoiceTaxes[] taxItems)
        {
            decimal amount = 0;
            if (taxItems == null)
            {
                return amount;
            }
            foreach (var taxItem in taxItems)
            {
                amount += taxItem.Amount.RoundToDecimals(2);
            }
            return amount;
        }

        /// <summary>
        /// Copies each tax entry one-to-one, in the same order, into a print row. Null input gives
        /// an empty list.
        /// </summary>
        private List<EsirInvoiceTaxPrint> InitTaxes(EsirInvoiceTaxes[] taxItems)
        {
            var taxes = new List<EsirInvoiceTaxPrint>();
            if (taxItems == null)
            {
                return taxes;
            }

            foreach (var taxItem in taxItems)
            {
                taxes.Add(new EsirInvoiceTaxPrint
                {
                    Amount = taxItem.Amount,
                    CategoryName = taxItem.CategoryName,
                    Label = taxItem.Label,
                    Rate = taxItem.Rate

                });
            }
            return taxes;
        }

        private List<EsirInvoicePaymentPrint> InitPayments(EsirInvoicePayments[] payments)
        {
            var paymentsToPrint = new List<EsirInvoicePaymentPrint>();
            if (payments == null)
            {
                return paymentsToPrint;
            }

            foreach (var payment in payments)
            {
                // The printed payment type name comes from PaymentTypeEnumWrapper rather than from
                // the enum name.
                paymentsToPrint.Add(new EsirInvoicePaymentPrint
                {
                    Amount = payment.Amount,
                    PaymentTypeName = new PaymentTypeEnumWrapper(payment.PaymentType).PaymentTypeText
                });
            }
            return paymentsToPrint;
        }

        /// <summary>
        /// Makes one print row per item. On refunds the row total is negated, so a refunded item of
        /// 50 prints as -50. The labels are joined with commas, so labels A and B print as "A,B".
        /// </summary>
        private List<EsirInvoiceItemPrint> InitItems(TransactionType transactionType, EsirInvoiceItem[] items)
        {
            var itemsToPrint = new List<EsirInvoiceItemPrint>();

            if(items == null)
            {
                return itemsToPrint;
            }

            foreach (var item in items)
            {
                var name = _AppendCodeToEsirItemName ? $"{item.Name} {item.Code}" : item.Name;
                itemsToPrint.Add(new EsirInvoiceItemPrint
                {
                    Gtin = item.Gtin,
                    MeasurementUnit = item.MeasurementUnit,
                    Name = name,
                    Quantity = item.Quantity,
                    TotalAmount = transactionType == TransactionType.Refund ? -item.TotalAmount : item.TotalAmount,
                    UnitPrice = item.UnitPrice,
                    Labels = String.Join(",", item.Labels.Select(x => x.Label))
                });
            }
            return itemsToPrint;
        }
    }
}
