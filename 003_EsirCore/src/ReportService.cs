/*
 * Builds sales reports from stored invoices. The three public report methods fill a
 * DetailedReportRequest and pass it to GetDetailedReport, which loads the invoices for the date
 * range and optional cashier, then walks each invoice once. For each invoice it sorts out the
 * sale, refund, advance and refund-of-a-refund cases, the last by loading the referenced invoice,
 * and signs the tax amounts. It also adds to the report's turnover fields and feeds every payment
 * into a per-type list through SetPaymentTypeInfo. After the loop it moves the gap between paid
 * and invoiced amounts off the cash entries, merges both payment lists into a cash balance and
 * groups the taxes. CreateReport builds a flatter summary view using the same sign rules.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;

namespace Esir.Core
{
    /// <summary>
    /// Holds only the persistence service. Every report call reloads its invoices, so no report
    /// state is kept between calls.
    /// </summary>
    public class ReportService : IReportService
    {
        private readonly IEsirPersistenceService _PersistanceService;

        public ReportService(IEsirPersistenceService PersistanceService)
        {
            _PersistanceService = PersistanceService;
        }

        /// <summary>
        /// The cashier name narrows the invoice query to that cashier. The dates pass through
        /// unchanged.
        /// </summary>
        public async Task<EsirInvoiceDetailedReport> GetCashierReport(CashierReportParameters cashierFilter)
        {
            var request = new DetailedReportRequest()
            {
                DateFrom = cashierFilter.DateFrom,
                DateTo = cashierFilter.DateTo,
                Cashier = cashierFilter.CashierName,
            };

            return await GetDetailedReport(request);
        }

        /// <summary>
        /// The same DateTime is used as both bounds and no cashier is set. Which invoices that
        /// covers depends on how GetEsirInvoices compares the bounds.
        /// </summary>
        public async Task<EsirInvoiceDetailedReport> GetDailyReport(DateTime date)
        {
            var report = new DetailedReportRequest()
            {
                DateFrom = date,
                DateTo = date,
            };
            return await GetDetailedReport(report);
        }

        /// <summary>
        /// No cashier is set, so invoices from all cashiers in the period are included.
        /// </summary>
        public async Task<EsirInvoiceDetailedReport> GetPeriodicalReport(PeriodicDate periodicDate)
        {
            var report = new DetailedReportRequest()
            {
                DateFrom = periodicDate.DateFrom,
                DateTo = periodicDate.DateTo,
            };

            return await GetDetailedReport(report); ;
        }

        /// <summary>
        /// Builds a summary view in which the taxes are netted across transaction types and
        /// payments are totalled per PaymentType.
        /// </summary>
        private async Task<EsirInvoiceReportView> CreateReport(DateTime? dateFrom, DateTime? dateTo, string cashier)
        {
            decimal totalAmount = 0;
            decimal totalRefund = 0;
            decimal totalSaleAmount = 0;
            decimal totalAdvPaymentAmount = 0;
            List<TaxRateDTO> report;
            decimal totalRealization = 0;
            EsirInvoice esirCardDatails;
            decimal? totalTaxAmount = 0;
            decimal totalPaidAmount = 0;
            decimal totalRefundAdvanceRefund = 0;
            decimal totalRerfundNormalRefund = 0;

            var inovicesTaxes = new List<TaxRateDTO>();
            // Every PaymentType value is pre-filled with zero. This lets the += on each payment
            // and the later Cash adjustment find a key for any defined value, and makes every type
            // appear in the output even when it had no payments.
            var paymentTypesTotalAmountDict = new Dictionary<PaymentType, decimal>();

            foreach (PaymentType type in Enum.GetValues(typeof(PaymentType)))
            {
                paymentTypesTotalAmountDict.Add(type, 0);
            }

            var invoices = await _PersistanceService.GetEsirInvoices(dateFrom, dateTo, cashier, true);

            foreach (var invoice in invoices)
            {
                bool isSale = invoice.TransactionType == TransactionType.Sale;
                decimal invAdvPaymentAmount = 0;
                bool isRefundAdvanceRefund = false;
                decimal refundAdvaceRefundAmount = 0;
                bool isRefundNormalRefund = false;
                decimal refundNormalRefundAmount = 0;
                var refInvoice = new EsirInvoice();

                if (invoice.InvoiceType == InvoiceType.Normal)
                {
                    invAdvPaymentAmount = invoice.AdvancedPaymentAmount.GetValueOrDefault();
                }

                // Only refunds that carry a referent number look up the earlier invoice. If the
                // lookup returns null, both flags stay false and the invoice is handled as a plain
                // refund.
                if (invoice.TransactionType == TransactionType.Refund && !string.IsNullOrEmpty(invoice.ReferentDocumentNumber))
                {
                    refInvoice = await _PersistanceService.GetEsirInvoiceByInvoiceNumber(invoice.ReferentDocumentNumber);
                    if (refInvoice != null)
                    {
                        isRefundAdvanceRefund = refInvoice.TransactionType == TransactionType.Refund && refInvoice.InvoiceType == InvoiceType.Advance;
                        isRefundNormalRefund = refInvoice.TransactionType == TransactionType.Refund && refInvoice.InvoiceType == InvoiceType.Normal;

                        if (isRefundAdvanceRefund)
                        {
                            refundAdvaceRefundAmount = refInvoice.TotalAmount;
                            totalRefundAdvanceRefund += refundAdvaceRefundAmount;
                        }
                        else if (isRefundNormalRefund)
                        {
                            refundNormalRefundAmount = refInvoice.TotalAmount;
                            totalRerfundNormalRefund += refundNormalRefundAmount;
                        }
                    }
                }

                // A sale adds to both the sale total and the net total. A refund of a refund
                // lowers totalRefund by the referenced invoice's total. Any other refund raises
                // totalRefund and lowers the net total. Example: a sale of 100 and then a refund
                // of 30 leave totalAmount at 70 and totalRefund at 30.
                if (isSale)
                {
                    totalSaleAmount += invoice.TotalAmount;

                    totalAmount += invoice.TotalAmount;

                    totalAdvPaymentAmount += invAdvPaymentAmount;
                }
                else if (isRefundAdvanceRefund)
                {
                    totalRefund -= refundAdvaceRefundAmount;
                }
                else if (isRefundNormalRefund)
                {
                    totalRefund -= refundNormalRefundAmount;
                }
                else
                {
                    totalRefund += invoice.TotalAmount;

                    totalAmount -= invoice.TotalAmount;

                    totalAdvPaymentAmount -= invAdvPaymentAmount;
                }

                foreach (var tax in invoice.TaxItems)
                {
                    decimal taxAmount = 0;

                    // Sales and refunds of refunds keep the tax positive, and other refunds make
                    // it negative, so that summing a sale and its refund nets the tax out.
                    if (isRefundAdvanceRefund | isRefundNormalRefund)
                    {
                        taxAmount = tax.Amount;
                    }
                    else
                        taxAmount = isSale ? tax.Amount : -tax.Amount;

                    var taxDto = new TaxRateDTO()
                    {
                        TaxCategoryName = tax.CategoryName,
                        TaxLabel = tax.Label,
                        TaxRate = tax.Rate,
                        TaxAmount = taxAmount,
                        InvoiceType = invoice.InvoiceType,
                        TransactionType = invoice.TransactionType
                    };

                    inovicesTaxes.Add(taxDto);

                    totalTaxAmount += taxAmount;
                }

                if (invoice.Payment != null)
                {
                    foreach (var payment in invoice.Payment)
                    {
                        decimal paymentAmount = 0;

                        if (!isRefundAdvanceRefund || !isRefundNormalRefund)
                        {
                            paymentAmount = isSale ? payment.Amount : -payment.Amount;
                        }

                        paymentTypesTotalAmountDict[payment.PaymentType] += paymentAmount;

                        totalPaidAmount += paymentAmount;
                    }
                }
            }

            // Grouping by label, category and rate alone merges sale and refund lines. Example:
            // +20 from a sale and -6 from a refund at the same rate become one line of 14.
            report = inovicesTaxes
                .GroupBy(x => new { x.TaxLabel, x.TaxCategoryName, x.TaxRate })
                .Select(g => new TaxRateDTO()
                {
                    TaxLabel = g.Key.TaxLabel,
                    TaxCategoryName = g.Key.TaxCategoryName,
                    TaxRate = g.Key.TaxRate,
                    TaxAmount = g.Sum(x => x.TaxAmount)
                })
                .ToList();

            // This is net payments plus applied advances minus the net invoiced total. Example:
            // 120 paid against a 100 sale with no advance gives 20, which is then taken off Cash,
            // leaving Cash at 100.
            totalRealization = totalPaidAmount + totalAdvPaymentAmount - totalAmount;

            paymentTypesTotalAmountDict[PaymentType.Cash] -= totalRealization;

            // The header fields come from the first invoice. With no invoices, they stay null.
            esirCardDatails = invoices.FirstOrDefault();

            return new EsirInvoiceReportView()
            {
                InovicesTaxes = report,
                PaymentTypesTotalAmount = paymentTypesTotalAmountDict
                   .ToDictionary(x => new PaymentTypeEnumWrapper(x.Key).PaymentTypeText, x => x.Value),
                Address = esirCardDatails?.Address,
                OrganizationName = esirCardDatails?.OrganizationName,
                City = esirCardDatails?.City,
                Refund = totalRefund,
                Tin = esirCardDatails?.Tin,
                TotalAmount = totalSaleAmount,
                TotalTaxAmount = (decimal)totalTaxAmount,
                TotalAdvPaymentAmount = totalAdvPaymentAmount
            };
        }

        /// <summary>
        /// Builds the detailed report. It splits turnover into sale, refund, cancellation and
        /// advance fields, and keeps separate payment-type lists for normal and advance invoices.
        /// </summary>
        public async Task<EsirInvoiceDetailedReport> GetDetailedReport(DetailedReportRequest detailedDailyReport)
        {
            decimal totalSaleAmount = 0;
            decimal totalAdvPaymentAmount = 0;
            decimal totalTaxAmount = 0;
            decimal totalPaidSaleAmount = 0;
            decimal totalPaidAdvanceSaleAmount = 0;
            decimal totalAdvanceSaleAmount = 0;
            decimal invAdvPaymentAmount = 0;
            decimal refundAdvaceRefundAmount = 0;
            decimal refundNormalRefundAmount = 0;

            var invoices = await _PersistanceService.GetEsirInvoices(detailedDailyReport.DateFrom, detailedDailyReport.DateTo, detailedDailyReport.Cashier, true);

            var advPaymentInfos = new List<PaymentTypeInfo>();
            var paymentInfos = new List<PaymentTypeInfo>();

            PaymentTypeInfo paymentInfocashType = null;
            PaymentTypeInfo advPaymentInfocashType = null;

            var inovicesTaxes = new List<TaxRateDTO>();

            var cardDetails = invoices.FirstOrDefault();


            var eirDetailedReport = new EsirInvoiceDetailedReport();

            eirDetailedReport.InovicesTaxes = new List<TaxRateDTO>();

            // A normal refund whose BuyerId equals this string, built from the first invoice's
            // Tin, is counted as a cancellation rather than a refund.
            var tinTemplate = $"10:{cardDetails?.Tin}";

            foreach (var invoice in invoices)
            {
                // Reset for each invoice so a previous refund-of-refund amount or applied advance
                // cannot carry into this one.
                refundNormalRefundAmount = 0;
                refundAdvaceRefundAmount = 0;
                invAdvPaymentAmount = 0;
                bool isSale = invoice.TransactionType == TransactionType.Sale;
                bool isInvoiceTypeNormal = invoice.InvoiceType == InvoiceType.Normal;
                bool isRefundAdvanceRefund = false;
                bool isRefundNormalRefund = false;
                decimal totalRefund = 0;
                EsirInvoice refInvoice;

                if (isInvoiceTypeNormal)
                {
                    invAdvPaymentAmount = invoice.AdvancedPaymentAmount.GetValueOrDefault();
                }

                // refInvoice starts as a new non-null object and stays non-null when there is no
                // referent number. It becomes null only when the lookup finds nothing, and that
                // distinction is what the check inside the payment loop tests.
                refInvoice = new EsirInvoice();

                // Any invoice with a referent number is looked up. The refund-of-refund flags need
                // both this invoice and the referenced one to be refunds.
                if (!string.IsNullOrEmpty(invoice.ReferentDocumentNumber))
                {
                    refInvoice = await _PersistanceService.GetEsirInvoiceByInvoiceNumber(invoice.ReferentDocumentNumber);
                    if (refInvoice != null)
                    {
                        // The two flags depend on the referenced invoice's type (Advance or
                        // Normal), so at most one of them can be true.
                        isRefundAdvanceRefund = refInvoice.TransactionType == TransactionType.Refund && refInvoice.InvoiceType == InvoiceType.Advance && invoice.TransactionType == TransactionType.Refund;

                        isRefundNormalRefund = refInvoice.TransactionType == TransactionType.Refund && refInvoice.InvoiceType == InvoiceType.Normal && invoice.TransactionType == TransactionType.Refund;

                        if (isRefundAdvanceRefund)
                        {
                            refundAdvaceRefundAmount = refInvoice.TotalAmount;
                        }

                        if (isRefundNormalRefund)
                        {
                            refundNormalRefundAmount = refInvoice.TotalAmount;
                        }
                    }
                }

                if (invoice.TaxItems != null)
                {
                    foreach (var tax in invoice.TaxItems)
                    {
                        decimal taxAmount = 0;

                        if (isRefundAdvanceRefund | isRefundNormalRefund)
                        {
                            taxAmount = tax.Amount;
                        }
                        else
                            taxAmount = isSale ? tax.Amount : -tax.Amount;

                        var taxDto = new TaxRateDTO()
                        {
                            TaxCategoryName = tax.CategoryName,
                            TaxLabel = tax.Label,
                            TaxRate = tax.Rate,
                            TaxAmount = taxAmount,
                            InvoiceType = invoice.InvoiceType,
                            TransactionType = invoice.TransactionType,
                        };

                        inovicesTaxes.Add(taxDto);

                        totalTaxAmount += taxAmount;
                    }
                }


                // The branches are tried in order: sales, then refunds of advance refunds, then
                // refunds of normal refunds, then normal refunds split by buyer, with every
                // remaining refund going to AdvanceRefund. Each refund of a refund uses the
                // referenced invoice's total, not this invoice's own total.
                if (isSale)
                {
                    totalAdvPaymentAmount += invAdvPaymentAmount;
                    if (isInvoiceTypeNormal)
                    {
                        totalSaleAmount += invoice.TotalAmount;
                        // The advance applied to a normal sale is counted as advance realization.
                        // A normal refund to a buyer other than the TIN string takes it back off.
                        eirDetailedReport.AdvanceRealization += invAdvPaymentAmount;
                    }
                    else if (invoice.InvoiceType == InvoiceType.Advance)
                    {
                        eirDetailedReport.AdvanceSale += invoice.TotalAmount;
                        totalAdvanceSaleAmount += invoice.TotalAmount;
                    }
                }
                else if (isRefundAdvanceRefund)
                {
                    totalRefund -= refundAdvaceRefundAmount;
                    eirDetailedReport.AdvanceSale += refundAdvaceRefundAmount;
                }
                else if (isRefundNormalRefund)
                {
                    eirDetailedReport.TurnoverRefund -= refundNormalRefundAmount;
                }
                else if (isInvoiceTypeNormal)
                {
                    // Example: if the first invoice's Tin is "X", a normal refund with BuyerId
                    // "10:X" goes to TurnoverCancellation. Any other BuyerId goes to
                    // TurnoverRefund.
                    if (invoice.BuyerId == tinTemplate)
                    {
                        eirDetailedReport.TurnoverCancellation += invoice.TotalAmount;
                    }
                    else
                    {
                        eirDetailedReport.TurnoverRefund += invoice.TotalAmount;
                        eirDetailedReport.AdvanceRealization -= invAdvPaymentAmount;
                    }
                }
                else
                {
                    eirDetailedReport.AdvanceRefund += invoice.TotalAmount;
                }

                if (invoice.Payment != null)
                {
                    foreach (var payment in invoice.Payment)
                    {
                        decimal paymentAmount = 0;

                        if (!isRefundAdvanceRefund || !isRefundNormalRefund)
                        {
                            paymentAmount = isSale ? payment.Amount : -payment.Amount;
                        }

                        // Normal invoices feed paymentInfos, and only sale payments count towards
                        // totalPaidSaleAmount.
                        if (isInvoiceTypeNormal)
                        {
                            totalPaidSaleAmount += isSale ? paymentAmount : 0;

                            // For a sale, refInvoice is non-null unless its lookup returned null,
                            // so the applied advance is usually zeroed here. A new entry then
                            // records the payment alone, and later payments of the same invoice
                            // also see zero.
                            invAdvPaymentAmount = (isSale && refInvoice != null) ? 0 : invAdvPaymentAmount;

                            SetPaymentTypeInfo(invAdvPaymentAmount, paymentInfos, invoice, isSale, isRefundNormalRefund, payment);
                        }
                        else
                        {
                            // Advance invoices feed advPaymentInfos with no advance added. Only
                            // advance-sale payments count towards totalPaidAdvanceSaleAmount.
                            totalPaidAdvanceSaleAmount += isSale ? paymentAmount : 0;
                            SetPaymentTypeInfo(0, advPaymentInfos, invoice, isSale, isRefundAdvanceRefund, payment);
                        }
                    }
                }
            }


            // Example: normal sales of 100 with 80 paid by card, 30 in cash and 0 advance give 10.
            // The Cash entry's SaleAmount drops from 30 to 20, so the entries sum to the invoiced
            // 100.
            var totalRealization = totalPaidSaleAmount + totalAdvPaymentAmount - totalSaleAmount;

            paymentInfocashType = paymentInfos.FirstOrDefault(p => p.PaymentType == PaymentType.Cash);

            if (paymentInfocashType != null)
            {
                paymentInfocashType.SaleAmount -= totalRealization;
            }

            // This applies the same correction to advance invoices. Example: 50 paid in cash
            // against advance sales of 45 gives 5, which is taken off the advance Cash entry.
            var advRealization = totalPaidAdvanceSaleAmount - totalAdvanceSaleAmount;

            advPaymentInfocashType = advPaymentInfos.FirstOrDefault(p => p.PaymentType == PaymentType.Cash);

            if (advPaymentInfocashType != null)
            {
                advPaymentInfocashType.SaleAmount -= advRealization;
            }

            eirDetailedReport.TurnoverSale = totalSaleAmount;
            eirDetailedReport.AdvancedPaymentTypes = advPaymentInfos;
            eirDetailedReport.PaymentTypesAmount = paymentInfos;
            eirDetailedReport.CashBalance = new List<PaymentTypeInfo>();

            // CalculateCashBalance also sets CashBalance on the report itself, so the empty list
            // assigned just before is replaced either way.
            eirDetailedReport.CashBalance = CalculateCashBalance(eirDetailedReport);

            // Unlike the summary view, taxes stay split by transaction and invoice type, so sale
            // and refund lines at the same rate are reported separately.
            var invTaxMergeList = inovicesTaxes
                .GroupBy(x => new { x.TaxLabel, x.TaxCategoryName, x.TaxRate, x.TransactionType, x.InvoiceType })
                .Select(g => new TaxRateDTO()
                {
                    TaxLabel = g.Key.TaxLabel,
                    TaxCategoryName = g.Key.TaxCategoryName,
                    TaxRate = g.Key.TaxRate,
                    TaxAmount = g.Sum(x => x.TaxAmount),
                    InvoiceType = g.Key.InvoiceType,
                    TransactionType = g.Key.TransactionType,
                })
                .ToList();

            // A second grouping by invoice and transaction type reorders the lines. Entries of the
            // same type pair end up together, in the order each pair first appears.
            var groupByTransCat = invTaxMergeList.GroupBy(t => new { t.InvoiceType, t.TransactionType }).ToList();

            eirDetailedReport.InovicesTaxes = new List<TaxRateDTO>();
            foreach (var kGroup in groupByTransCat)
            {
                foreach (var v in kGroup)
                {
                    eirDetailedReport.InovicesTaxes.Add(new TaxRateDTO
                    {
                        InvoiceType = kGroup.Key.InvoiceType,
                        TransactionType = kGroup.Key.TransactionType,
                        TaxAmount = v.TaxAmount,
                        TaxCategoryName = v.TaxCategoryName,
                        TaxLabel = v.TaxLabel,
                        TaxRate = v.TaxRate

                    });
                }
            }

            eirDetailedReport.TotalTaxAmount = totalTaxAmount;
            eirDetailedReport.Address = cardDetails?.Address;
            eirDetailedReport.OrganizationName = cardDetails?.OrganizationName;
            eirDetailedReport.Tin = cardDetails?.Tin;
            eirDetailedReport.City = cardDetails?.City;
            // Each total is sale minus refund over the per-type entries, taken after the cash
            // corrections above.
            eirDetailedReport.AdvancedPaymentTypesTotal = eirDetailedReport.AdvancedPaymentTypes.Sum(i => i.SaleAmount - i.RefundAmount);
            eirDetailedReport.PaymentTypesAmountTotal = eirDetailedReport.PaymentTypesAmount.Sum(i => i.SaleAmount - i.RefundAmount);
            return eirDetailedReport;
        }

        /// <summary>
        /// Adds one payment to the entry for its PaymentType, creating the entry on first use. The
        /// advance amount is added to SaleAmount only when the entry is new.
        /// </summary>
        private static void SetPaymentTypeInfo(decimal invAdvPaymentAmount, List<PaymentTypeInfo> paymentInfos, EsirInvoice invoice, bool isSale, bool isRefundRefund, EsirInvoicePayments payment)
        {
            var advance = invoice.InvoiceType == InvoiceType.Advance;

            var paymentIfo = paymentInfos.FirstOrDefault(i => i.PaymentType == payment.PaymentType);

            if (paymentIfo == null)
            {
                // For a new entry, a sale puts the payment plus the advance into SaleAmount, and a
                // refund of a normal invoice puts the payment into RefundAmount. A refund of an
                // advance records nothing.
                paymentInfos.Add(new PaymentTypeInfo()
                {
                    PaymentType = payment.PaymentType,
                    SaleAmount = isSale ? payment.Amount + invAdvPaymentAmount : 0,
                    RefundAmount = !isSale && !advance ? payment.Amount : 0,
                    TransactionType = invoice.TransactionType
                });
            }
            else
            {
                // This finds the same entry as paymentIfo through the same predicate, so each
                // assignment below updates that one object in place.
                var adv = paymentInfos.Where(i => i.PaymentType == payment.PaymentType).FirstOrDefault();

                // A refund of a refund lowers RefundAmount by this invoice's own total and leaves
                // SaleAmount unchanged.
                if (isRefundRefund)
                {
                    adv.SaleAmount = paymentIfo.SaleAmount;
                    adv.RefundAmount -= invoice.TotalAmount;
                }
                else if (invoice.InvoiceType == InvoiceType.Normal)
                {
                    // A normal invoice adds the payment to SaleAmount for a sale and to
                    // RefundAmount otherwise.
                    adv.SaleAmount = isSale ? paymentIfo.SaleAmount + payment.Amount : paymentIfo.SaleAmount;
                    adv.RefundAmount = !isSale ? paymentIfo.RefundAmount + payment.Amount : paymentIfo.RefundAmount;
                }
                else if (invoice.InvoiceType == InvoiceType.Advance)
                {
                    // Advance sales add the payment amount, as a new entry does. The existing
                    // RefundAmount stays.
                    adv.SaleAmount = isSale ? paymentIfo.SaleAmount + payment.Amount : paymentIfo.SaleAmount;
                    adv.RefundAmount = paymentIfo.RefundAmount;
                }
            }
        }

        /// <summary>
        /// Merges the advance and normal payment lists into one balance per PaymentType and stores
        /// it on the report as well as returning it.
        /// </summary>
        private List<PaymentTypeInfo> CalculateCashBalance(EsirInvoiceDetailedReport esirInvoiceDetaildReport)
        {
            esirInvoiceDetaildReport.CashBalance = new List<PaymentTypeInfo>();

            // Advance entries are copied into new objects, so the sums added below do not change
            // AdvancedPaymentTypes.
            foreach (var item in esirInvoiceDetaildReport.AdvancedPaymentTypes)
            {
                esirInvoiceDetaildReport.CashBalance.Add(new PaymentTypeInfo()
                {
                    PaymentType = item.PaymentType,
                    RefundAmount = item.RefundAmount,
                    SaleAmount = item.SaleAmount,
                    TransactionType = item.TransactionType
                });
            }

            for (int i = 0; i < esirInvoiceDetaildReport.PaymentTypesAmount.Count; i++)
            {
                PaymentType payment = esirInvoiceDetaildReport.PaymentTypesAmount[i].PaymentType;

                PaymentTypeInfo balanceItem = esirInvoiceDetaildReport.CashBalance.Where(i => i.PaymentType == payment).FirstOrDefault();
                // When both lists have the type, the normal entry's sale and refund amounts are
                // added onto the copied advance entry.
                if (balanceItem != null)
                {
                    balanceItem.SaleAmount += esirInvoiceDetaildReport.PaymentTypesAmount[i].SaleAmount;
                    balanceItem.RefundAmount += esirInvoiceDetaildReport.PaymentTypesAmount[i].RefundAmount;
                }
                else
                {
                    // A type found only among normal payments is added as the same object held in
                    // PaymentTypesAmount, not as a copy.
                    esirInvoiceDetaildReport.CashBalance.Add(esirInvoiceDetaildReport.PaymentTypesAmount[i]);
                }
            }

            return esirInvoiceDetaildReport.CashBalance;
        }
    }
}
