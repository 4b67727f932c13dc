/*
 * Builds printer-ready TextDocument objects for fiscal receipts and turnover reports. Each static
 * method starts a fresh TextDocument and appends operations in print order: mode switches,
 * formatted lines through AddLine, dividers, a QR code, a cut and an optional cash-drawer kick. It
 * then returns the document without printing it. Invoice printing switches the thread's current
 * culture to sr-Cyrl-RS while it formats numbers and restores the caller's culture at the end. The
 * report methods do not change the culture, so their separators follow whatever culture the
 * calling thread already has. Almost every value is printed as supplied; the few calculations are
 * tax rounding and summing on invoices, and sale-minus-refund amounts in one report layout.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Core.Printer.Documents;

namespace Esir.Core.Printer;

/// <summary>
/// Holds no state and has only static members, so every method can be called on its own and in any
/// order.
/// </summary>
public class ReportPrinter
{
    /// <summary>
    /// Builds a document holding only a drawer-kick operation, with no text and no cut, so the
    /// drawer can be opened without printing a receipt.
    /// </summary>
    public static TextDocument CashDrawerKickOut()
    {
        return new TextDocument()
        {
            Operations =
            {
                new CashDrawerKickOutOperation(),
            },
        };
    }

    public static TextDocument CreateTextDocumentFromInvoice(
        EsirInvoicePrint invoice,
        bool autoCashDrawerKickOut)
    {
        // CurrentCulture is per thread. The previous value is kept so the thread's culture can be
        // put back after all amounts are formatted.
        var lastCulture = System.Globalization.CultureInfo.CurrentCulture;
        // The false argument means the culture is built from its default data and ignores user
        // overrides. Every N2 or N3 amount below therefore uses that culture's separators.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("sr-Cyrl-RS", false); // This is used for formating currencies

        TextDocument doc = new TextDocument();
        // The receipt begins in normal mode before any optional condensed text.
        doc.Operations.Add(new SelectNormalModeOperation());

        // TextBefore is printed only when it is not null. Each segment from the split becomes its
        // own condensed, left-aligned line.
        if (invoice.TextBefore != null)
        {
            doc.Operations.Add(new SelectCondensedModeOperation());
            // The split uses only the CRLF pair. A lone LF stays inside the segment it appears in.
            var lines = invoice.TextBefore.Split("\r\n");
            foreach (string currentLine in lines)
            {
                doc.AddLine(@"{\a0\Al\s}", currentLine);
            }
            // Switches back to normal mode so the header and all later lines are not printed
            // condensed.
            doc.Operations.Add(new SelectNormalModeOperation());
        }

        // Banner pattern used for headings: the two outer columns get empty strings and the middle
        // text is padded with one space on each side.
        doc.AddLine(@"{\t=}{\Ac\a1}{\t=} ", "", " " + invoice.StartInvoiceText + " ", "");
        doc.AddLine(@"{\a1\w1\Ac\w1}", invoice.Tin);
        doc.AddLine(@"{\a1\w1\Ac\w1}", invoice.OrganizationName);
        doc.AddLine(@"{\a1\w1\Ac\w1}", invoice.LocationName);
        doc.AddLine(@"{\a1\w1\Ac\w1}", invoice.Address);
        doc.AddLine(@"{\a1\w1\Ac\w1}", invoice.City);
        doc.AddLine(@"{\a1\Al}{\Ar\w1}", "Kasir:", invoice.Cashier);
        // The buyer ID line depends only on the visibility flag, not on the value. When the flag
        // is true, the line prints even if BuyerId is empty.
        if (invoice.BuyerIdVisible)
        {
            doc.AddLine(@"{\a1\Al\w1}{\Ar\w1}", "ID kupca:", invoice.BuyerId);
        }
        if (invoice.BuyerCostCenterIdVisible)
        {
            doc.AddLine(@"{\a1\Al\w1}{\Ar\w1}", "Opciono polje kupca:", invoice.BuyerCostCenterId);
        }
        doc.AddLine(@"{\a1\Al\w1}{\Ar\w1}", "Esir broj:", invoice.EsirNumber);
        // Date, referent number and referent time lines are skipped when their values are null,
        // empty or whitespace only.
        if (!String.IsNullOrWhiteSpace(invoice.DateTimeOfIssue))
        {
            doc.AddLine(@"{\a1\Al\w1}{\Ar\w1}", "Esir vreme:", invoice.DateTimeOfIssue);
        }
        if (!String.IsNullOrWhiteSpace(invoice.ReferentDocumentNumber))
        {
            doc.AddLine(@"{\a1\Al\w1}{\Ar\w1}", "Ref broj:", invoice.ReferentDocumentNumber);
        }
        if (!String.IsNullOrWhiteSpace(invoice.ReferentDocumentDateTime))
        {
            doc.AddLine(@"{\a1\Al\w1}{\Ar\w1}", "Ref vreme:", invoice.ReferentDocumentDateTime);
        }
        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " " + invoice.Title + " ", "");

        doc.AddLine(@"{\Ac}", "Artikli");
        doc.Operations.Add(new PrintDividerOperation('='));
        // The column header fixes the order used by the second line of each item: name slot, unit
        // price, quantity, line total.
        doc.AddLine(@"{\Al\p10}{\Ar}{\Ac}{\Ar}", "Naziv", "Cena", "Kol.", "Ukupno");
        doc.Operations.Add(new PrintDividerOperation('-'));
        foreach (var item in invoice.Items)
        {
            // Labels are always wrapped in parentheses, so an empty Labels value still prints
            // "()".
            var labels = "(" + item.Labels + ")";
            var unit = item.MeasurementUnit;
            // The unit suffix is left off only when the unit is exactly the empty string. For
            // example, name "Hleb", labels "A" and unit "kom" give "Hleb (A)/kom".
            string name = item.Name + " " + labels + ((unit != String.Empty) ? "/" + unit : "");
            // Quantity minus its truncated part tests for a fraction. For example, 1.5 gives 0.5 >
            // 0, so it prints with three decimals through N3. A value of 2 gives 0, so it prints
            // as a plain "2" with no decimals.
            string quantity = item.Quantity - Decimal.Truncate(item.Quantity) > 0
                ? String.Format("{0:N3}", item.Quantity)
                : Decimal.Truncate(item.Quantity).ToString();
            doc.AddLine(@"{\w1\s}", name);
            // The first column is left empty to sit under the name header. Quantity is already a
            // string, so the N2 specifier has no effect and the text built above is printed
            // unchanged.
            doc.AddLine(@"{\Al\p10}{\Ar}{\Ac}{\Ar}", "", item.UnitPrice.ToString("N2"),
                String.Format("{0:N2}", quantity), item.TotalAmount.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Ukupan iznos: ", string.Format("{0:N2}", invoice.TotalAmount));
        // The advance block appears only when AdvancedPaymentAmount has a value. Inside it, the
        // remaining amount to pay is printed only when the invoice is not a sale.
        if (invoice.AdvancedPaymentAmount.HasValue)
        {
            doc.AddLine(@"{\a1\Al}{\Ar}", "Plaćeno avansom: ", $"{invoice.AdvancedPaymentAmount:N2}");
            doc.AddLine(@"{\a1\Al}{\Ar}", "Pdv na avans : ", $"{invoice.AdvancedPaymentTaxAmount:N2}");
            doc.Operations.Add(new PrintDividerOperation('-'));
            if (!invoice.IsSale)
            {
                doc.AddLine(@"{\a1\Al}{\Ar}", "Preostalo za plaćanje: ", invoice.RemainedToPay.ToString("N2"));
            }
        }

        doc.Operations.Add(new PrintDividerOperation('-'));
        // One line per payment, in the order the list gives them. A null payment type name prints
        // as an empty label.
        foreach (var payment in invoice.Payments)
        {
            doc.AddLine(@"{\a1\Al}{\Ar}", payment.PaymentTypeName ?? "", $"{payment.Amount:N2}");
        }
        // The change line is tied to IsSale alone, so a sale shows it even when the amount is
        // zero.
        if (invoice.IsSale)
        {
            doc.AddLine(@"{\a1\Al}{\Ar}", "Povraćaj:", invoice.TotalReturnAmount.ToString("N2"));
        }
        // Non-fiscal invoices get an extra divider and a centered notice before the tax table.
        if (!invoice.IsFiscalInvoice)
        {
            doc.Operations.Add(new PrintDividerOperation('='));
            doc.AddLine(@"{\Ac\sbh}", "OVO NIJE FISKALNI RAČUN");
        }

        doc.Operations.Add(new PrintDividerOperation('='));

        doc.AddLine(@"{\Al}{\Al}{\Ar}{\Ar}", "Oznaka", "Naziv", "Stopa", "Porez");
        doc.Operations.Add(new PrintDividerOperation('-'));

        // Running total of the rounded tax amounts, printed as the tax total below.
        decimal turnoverTaxPayerVAT = 0;
        foreach (var tax in invoice.Taxes)
        {
            // Each tax is rounded before it is printed and summed, so the total always equals the
            // sum of the printed rows. For example, 1.005 and 2.125 round to 1.01 and 2.13, which
            // print a total of 3.14. Rounding the raw sum of 3.130 would give 3.13.
            var taxAmount = RoundMoney(tax.Amount, 2);
            doc.AddLine(@"{\Al}{\Al}{\Ar}{\Ar}", tax.Label ?? "",
                tax.CategoryName ?? "",
                $"{tax.Rate:N2}%",
                $"{taxAmount:N2}");
            turnoverTaxPayerVAT += taxAmount;
        }
        doc.Operations.Add(new PrintDividerOperation('-'));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Ukupno poreza: ", $"{turnoverTaxPayerVAT:N2}");
        doc.Operations.Add(new PrintDividerOperation('='));

        // The PFR time, number and counter lines are printed without null or blank checks.
        doc.AddLine(@"{\a1\Al}{\Ar}", "PFR vreme:", invoice.SdcDateTime);
        doc.AddLine(@"{\a1\Al}{\Ar}", "PFR broj:", invoice.InvoiceNumber);
        doc.AddLine(@"{\a1\Al}{\Ar}", "Brojač računa:", invoice.InvoiceCounter);

        doc.Operations.Add(new PrintDividerOperation('='));

        // The QR code carries VerificationUrl and is printed centered. The size 50, Model2 and
        // correction level L are passed as they are to the operation.
        doc.Operations.Add(new PrintQRCodeOperation(invoice.VerificationUrl, QRCodeAlignment.Center, 50, QRCodeModel.Model2, QRCodeCorrectionLevel.L));

        // A divider of spaces is used as a blank gap below the QR code.
        doc.Operations.Add(new PrintDividerOperation(' '));

        // When the signature is shown, it gets a blank divider above and below it.
        if (invoice.BuyerSignatureVisible)
        {
            doc.Operations.Add(new PrintDividerOperation(' '));
            doc.AddLine(@"{\Al\a1}{\Al\t_}", "Potpis kupca:", "");
            doc.Operations.Add(new PrintDividerOperation(' '));
        }

        // Unlike the opening banner, the outer columns here receive "=" instead of empty strings.
        doc.AddLine(@"{\t=}{\Ac\a1}{\t=} ", "=", " " + invoice.EndInvoiceText + " ", "=");

        // TextAfter is handled like TextBefore, but no switch back to normal mode follows. The cut
        // comes straight after the last condensed line.
        if (invoice.TextAfter != null)
        {
            doc.Operations.Add(new SelectCondensedModeOperation());
            string[] lines = invoice.TextAfter.Split("\r\n");
            foreach (var line in lines)
            {
                doc.AddLine(@"{\a0\Al\s}", line);
            }
        }

        // The cut is added before the drawer kick, so the drawer opens only after the receipt has
        // been cut.
        doc.Operations.Add(new CutOperation());//Cut
        if (autoCashDrawerKickOut) doc.Operations.Add(new CashDrawerKickOutOperation());//Open cash drawer

        // Restores the culture saved at the start. The document holds operations only, so nothing
        // appended later depends on the temporary culture.
        System.Globalization.CultureInfo.CurrentCulture = lastCulture; // This is used for formating currencies, so the last one should be restored back

        return doc;
    }

    /// <summary>
    /// Summary report built from a report view. The heading is chosen in this order: a cashier
    /// report when Cashier is non-empty, else a periodic report when PeriodicDate is set, else a
    /// daily report.
    /// </summary>
    public static TextDocument CreateReportTextDocument(EsirInvoiceReportView report)
    {
        TextDocument doc = new TextDocument();
        doc.Operations.Add(new SelectNormalModeOperation());

        if (!string.IsNullOrEmpty(report.Cashier))
        {
            doc.AddLine(@"{\Ac}", "IZVEŠTAJ KASIRA: " + report.Cashier);
            // The cashier branch reads PeriodicDate and calls .Value on both dates without checks,
            // so it requires a period with both dates set. A missing date throws instead of
            // printing.
            doc.AddLine(@"{\Ac}", "Od dana " + report.PeriodicDate.DateFrom.Value.ToString("dd.MM.yyyy") + " do dana " +
                report.PeriodicDate.DateTo.Value.ToString("dd.MM.yyyy"));
        }
        else if (report.PeriodicDate != null)
        {
            doc.AddLine(@"{\Ac}", "PERIODIČNI IZVEŠTAJ");
            doc.AddLine(@"{\Ac}", "Od dana " + report.PeriodicDate.DateFrom.Value.ToString("dd.MM.yyyy") + " do dana " +
                    report.PeriodicDate.DateTo.Value.ToString("dd.MM.yyyy"));
        }
        else
        {
            // DateDailyReport is inserted with its default string form, which follows the calling
            // thread's culture.
            doc.AddLine(@"{\Ac}", string.Format("DNEVNI IZVEŠTAJ: {0}", report.DateDailyReport) );
        }

        doc.Operations.Add(new PrintDividerOperation('='));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Naziv poreskog obveznika:", report.OrganizationName);
        doc.AddLine(@"{\a1\Al}{\Ar}", "PIB:", report.Tin);
        doc.AddLine(@"{\a1\Al}{\Ar}", "Adresa objekta:", report.Address);
        doc.AddLine(@"{\a1\Al}{\Ar}", "Grad:", report.City);
        doc.Operations.Add(new PrintDividerOperation('='));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Promet po stopama ", "");
        doc.Operations.Add(new PrintDividerOperation('='));
        doc.AddLine(@"{\Al}{\Al}{\Al}{\Ar}", "Oznaka", "Ime", "Stopa", "Porez");

        doc.Operations.Add(new PrintDividerOperation('-'));

        // Tax rows print the amounts as supplied, with no rounding, and each row is followed by
        // its own divider.
        foreach (TaxRateDTO taxRate in report.InovicesTaxes)
        {
            doc.AddLine(@"{\Al}{\Al}{\Al}{\Ar}", taxRate.TaxLabel, taxRate.TaxCategoryName,
                string.Format(taxRate.TaxRate.ToString("N2") + "%"), taxRate.TaxAmount.ToString("N2"));
            doc.Operations.Add(new PrintDividerOperation('-'));
        }

        // The "0.00" format has no group separator, unlike the "#,##0.00" totals at the end of the
        // method.
        doc.AddLine(@"{\a1\Al}{\Ar}", "Ukupno poreza: ", report.TotalTaxAmount.ToString("0.00"));
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Promet po vrstama plaćanja ", "");
        doc.AddLine(@"{\a1\Al}{\Ar}", "Vrsta plaćanja:", "Iznos");
        doc.Operations.Add(new PrintDividerOperation('-'));

        // Each dictionary entry prints its key as the payment type label and its value with two
        // decimals, with no grouping.
        foreach (var pair in report.PaymentTypesTotalAmount)
        {
            doc.AddLine(@"{\a1\Al}{\Ar}", pair.Key, pair.Value.ToString("0.00"));
        }

        doc.Operations.Add(new PrintDividerOperation('='));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Prodaja:", report.TotalAmount.ToString("#,##0.00"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Refundacija:", report.Refund.ToString("#,##0.00"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Ukupno:", report.Total.ToString("#,##0.00"));

        doc.Operations.Add(new CutOperation());

        return doc;
    }

    /// <summary>
    /// Detailed non-fiscal report. It prints turnover and cash-balance sections, repeating each
    /// payment list three times for sale, refund and total amounts. All advance sections, and the
    /// correction lines near the end, are printed only when AdvancedPaymentTypes has at least one
    /// entry.
    /// </summary>
    public static TextDocument CreateDetailedReport(EsirInvoiceDetailedReport report)
    {
        TextDocument doc = new TextDocument();

        // Any() reads the sequence once here, and the same collection is enumerated again in the
        // advance loops.
        var isPaymentTypeExists = report.AdvancedPaymentTypes.Any();

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " NEFISKALNI ISEČAK ", "");
        doc.AddLine(@"{\Ac}", report.Tin);
        doc.AddLine(@"{\Ac}", report.OrganizationName);
        doc.AddLine(@"{\Ac}", report.Address);
        doc.AddLine(@"{\Ac}", report.City);

        if (!string.IsNullOrEmpty(report.Cashier))
        {
            doc.AddLine(@"{\Ac\sbh}", "IZVEŠTAJ KASIRA");
            // DateFrom is formatted directly, while DateTo goes through .Value. A cashier report
            // therefore needs DateTo set, or this line throws.
            doc.AddLine(@"{\Ac}","Od dana " + report.DateFrom.ToString("dd.MM.yyyy") + " do dana " + report.DateTo.Value.ToString("dd.MM.yyyy"));
            doc.AddLine(@"{\Al}{\Ar}", "Kasir:", report.Cashier);
        }
        else if (report.DateTo != null)
        {
            doc.AddLine(@"{\Ac\sbh}", "PERIODIČNI IZVEŠTAJ");
            doc.AddLine(@"{\Ac}", "Od dana " + report.DateFrom.ToString("dd.MM.yyyy") + " do dana " + report.DateTo.Value.ToString("dd.MM.yyyy"));
        }
        else
        {
            doc.AddLine(@"{\Ac\sbh}", string.Format("DNEVNI IZVEŠTAJ") );
            doc.AddLine(@"{\Al}{\Ar}", "Radni dan:", report.DateFrom.ToString("dd.MM.yyyy"));
        }

        // The print time is the local machine time at the moment the document is built, not when
        // it is printed.
        doc.AddLine(@"{\Al}{\Ar}","Vreme štampanja",DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));

        doc.Operations.Add(new PrintDividerOperation('='));
        doc.AddLine(@"{\a1\Ac\sb}", "REKAPITULACIJA");

        doc.AddLine(@"{\a1\Al\sb}", "PROMET");
        // Recap rows use three columns: a left label, an empty middle column, and a right-aligned
        // amount.
        doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", "Prodaja:", "", report.TurnoverSale.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", "Storno:", "", report.TurnoverCancellation.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", "Refundacija:", "", report.TurnoverRefund.ToString("N2"));

        doc.Operations.Add(new PrintDividerOperation('-'));
        doc.AddLine(@"{\a1\Al\sb}{\t.}{\Ar\a1\sb}", "UKUPNO:", "", report.TurnoverTotal.ToString("N2"));

        doc.Operations.Add(new PrintDividerOperation(' '));

        if (isPaymentTypeExists)
        {
            doc.AddLine(@"{\a1\Al\sb}", "AVANS");
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", "Prodaja:", "", report.AdvanceSale.ToString("N2"));
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", "Realizacija:", "", report.AdvanceRealization.ToString("N2"));
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", "Refundacija:", "", report.AdvanceRefund.ToString("N2"));

            doc.Operations.Add(new PrintDividerOperation('-'));
            doc.AddLine(@"{\a1\Al\sb}{\t.}{\Ar\a1\sb}", "UKUPNO:", "", report.AdvanceTotal.ToString("N2"));

            doc.Operations.Add(new PrintDividerOperation(' '));

            doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Avansi po načinima plaćanja ", "");
            doc.AddLine(@"{\a1\sb}", "PRODAJA");

            // The same advance payment list is walked three times, so each payment type appears
            // under sale, refund and total in the same order.
            foreach (var pt in report.AdvancedPaymentTypes)
            {
                doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.SaleAmount.ToString("N2"));
            }
            doc.Operations.Add(new PrintDividerOperation('-'));

            doc.AddLine(@"{\a1\sb}", "REFUNDACIJA");
            foreach (var pt in report.AdvancedPaymentTypes)
            {
                doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.RefundAmount.ToString("N2"));
            }
            doc.Operations.Add(new PrintDividerOperation('-'));

            doc.AddLine(@"{\a1\sb}", "UKUPNO");
            foreach (var pt in report.AdvancedPaymentTypes)
            {
                doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.Total.ToString("N2"));
            }
            doc.Operations.Add(new PrintDividerOperation('-'));
        }

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Promet po načinu plaćanja ", "");
        doc.AddLine(@"{\a1\sb}", "PRODAJA");
        foreach (var pt in report.PaymentTypesAmount)
        {
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.SaleAmount.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\a1\sb}", "REFUNDACIJA");
        foreach (var pt in report.PaymentTypesAmount)
        {
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.RefundAmount.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\a1\sb}", "UKUPNO");
        foreach (PaymentTypeInfo pt in report.PaymentTypesAmount)
        {
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.Total.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.Operations.Add(new PrintDividerOperation('-'));
        doc.AddLine(@"{\Ac\sb}", "Stanje blagajne");
        doc.AddLine(@"{\a1\sb}", "PRODAJA");

        foreach (PaymentTypeInfo pt in report.CashBalance)
        {
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.SaleAmount.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\a1\sb}", "REFUNDACIJA");
        foreach (PaymentTypeInfo pt in report.CashBalance)
        {
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.RefundAmount.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\a1\sb}", "UKUPNO");
        foreach (PaymentTypeInfo pt in report.CashBalance)
        {
            doc.AddLine(@"{\a1\Al}{\t.}{\Ar\a1}", pt.PaymentTypeText, "", pt.Total.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation('-'));

        // TotalPaymentTypesAmount is printed as supplied and is not computed from the rows above.
        doc.AddLine(@"{\a1\Al\sb}{\t.}{\Ar\a1\sb}", "UKUPNO ", "", report.TotalPaymentTypesAmount.ToString("N2"));
        if (isPaymentTypeExists)
        {
            // The correction amount and the corrected cash total appear only when there are
            // advance payment types.
            doc.AddLine(@"{\a1\Al\sb}{\t.}{\Ar\a1\sb}", "KOREKCIJA", "", report.AdvanceRefundReal.ToString("N2"));
            doc.AddLine(@"{\a1\Al\sb}{\t.}{\Ar\a1\sb}", "UKUPNO SA KOR.", "", report.CashBalanceTotal.ToString("N2"));
        }

        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Promet po stopama ", "");
        doc.AddLine(@"{\Al}{\Al\p20}{\Al}{\Ar}", "Oznaka", "Ime", "Stopa", "Porez");

        foreach (TaxRateDTO taxRate in report.InovicesTaxes)
        {
            // This layout prints TaxLabelText, whereas the other two report layouts print
            // TaxLabel.
            doc.AddLine(@"{\Al}{\Al\p20}{\Al}{\Ar}", taxRate.TaxLabelText, taxRate.TaxCategoryName,
                (taxRate.TaxRate.ToString("N2") + "%"), taxRate.TaxAmount.ToString("N2"));
        }
        doc.Operations.Add(new PrintDividerOperation(' '));

        doc.AddLine(@"{\a1\Al\sb}{\t.}{\Ar\a1\sb}", "UKUPNO", "", report.TotalTaxAmount.ToString("N2"));

        // Normal mode is selected only near the end. This method never switches modes before this
        // point, so earlier lines use whatever mode the printer is already in.
        doc.Operations.Add(new SelectNormalModeOperation());

        doc.Operations.Add(new PrintDividerOperation(' '));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " NEFISKALNI ISEČAK ", "");

        doc.Operations.Add(new CutOperation());

        return doc;
    }

    /// <summary>
    /// Compact layout for the same detailed report type. Unlike CreateDetailedReport, it prints the
    /// advance totals without checking for advance payment types. Its per-payment rows show only
    /// amounts, with no payment type names.
    /// </summary>
    public static TextDocument CreateReportTextDocument(EsirInvoiceDetailedReport report)
    {
        TextDocument doc = new TextDocument();
        doc.Operations.Add(new SelectNormalModeOperation());

        if (!string.IsNullOrEmpty(report.Cashier))
        {
            doc.AddLine(@"{\Ac}", "IZVEŠTAJ KASIRA: " + report.Cashier);
            doc.AddLine(@"{\Ac}", "Od dana " + report.DateFrom.ToString("dd.MM.yyyy") + " do dana " +
                report.DateTo.Value.ToString("dd.MM.yyyy"));
        }
        else if (report.DateTo != null)
        {
            doc.AddLine(@"{\Ac}", "PERIODIČNI IZVEŠTAJ");
            doc.AddLine(@"{\Ac}", "Od dana " + report.DateFrom.ToString("dd.MM.yyyy") + " do dana " +
                    report.DateTo.Value.ToString("dd.MM.yyyy"));
        }
        else
        {
            // DateFrom is inserted with its default string form, which includes the time part and
            // follows the thread's culture.
            doc.AddLine(@"{\Ac}", string.Format("DNEVNI IZVEŠTAJ: {0}", report.DateFrom));
        }

        doc.Operations.Add(new PrintDividerOperation('='));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Naziv poreskog obveznika:", report.OrganizationName);
        doc.AddLine(@"{\a1\Al}{\Ar}", "PIB:", report.Tin);
        doc.AddLine(@"{\a1\Al}{\Ar}", "Adresa objekta:", report.Address);
        doc.AddLine(@"{\a1\Al}{\Ar}", "Grad:", report.City);
        doc.Operations.Add(new PrintDividerOperation('='));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Avans prodaja:", report.AdvanceSale.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Avans realizacija:", report.AdvanceRealization.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Avans refundacija:", report.AdvanceRefund.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Avans ukupno:", report.AdvanceTotal.ToString("N2"));

        doc.AddLine(@"{\a1\Al}{\Ar}", "Promet prodaja:", report.TurnoverSale.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Promet refundacija:", report.TurnoverRefund.ToString("N2"));
        doc.AddLine(@"{\a1\Al}{\Ar}", "Promet storno:", report.TurnoverCancellation.ToString("N2"));

        doc.AddLine(@"{\a1\Al}{\Ar}", "Promet ukupno:", report.TurnoverTotal.ToString("N2"));
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Avansi po načinima plaćanja ", "");
        doc.AddLine(@"{\Ar}{\Ar}{\Ar}", "Prodaja", "Refundacija", "Ukupno");
        // The third column is worked out here as sale minus refund. For example, 120.00 sale and
        // 20.00 refund print 100.00. The refund column uses "0.00", without group separators.
        foreach (var pt in report.AdvancedPaymentTypes)
        {
            doc.AddLine(@"{\a1\Ar}{\Ar}{\Ar}",
                pt.SaleAmount.ToString("N2"),
                pt.RefundAmount.ToString("0.00"),
                (pt.SaleAmount - pt.RefundAmount).ToString("N2"));
        }

        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Promet po vrstama plaćanja ", "");
        doc.AddLine(@"{\a1\Al}{\Ar}", "Vrsta plaćanja:", "Iznos");
        doc.Operations.Add(new PrintDividerOperation('-'));

        doc.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " Promet po načinima plaćanja ", "");
        doc.AddLine(@"{\Ar}{\Ar}{\Ar}", "Prodaja", "Refundacija", "Ukupno");
        // Payment rows use the same sale-minus-refund calculation as the advance rows above, not
        // the Total property.
        foreach (var item in report.PaymentTypesAmount)
        {
            doc.AddLine(@"{\a1\Ar}{\Ar}{\Ar}",
                item.SaleAmount.ToString("N2"),
                item.RefundAmount.ToString("0.00"),
                (item.SaleAmount - item.RefundAmount).ToString("N2"));
        }

        doc.Operations.Add(new PrintDividerOperation('='));
        doc.Operations.Add(new PrintDividerOperation('='));

        doc.AddLine(@"{\Al}{\Al}{\Al}{\Ar}", "Oznaka", "Ime", "Stopa", "Porez");
        doc.Operations.Add(new PrintDividerOperation('-'));

        // Each tax row is followed by its own divider, matching the report view layout.
        foreach (TaxRateDTO taxRate in report.InovicesTaxes)
        {
            doc.AddLine(@"{\Al}{\Al}{\Al}{\Ar}", taxRate.TaxLabel, taxRate.TaxCategoryName,
                string.Format(taxRate.TaxRate.ToString("N2") + "%"), taxRate.TaxAmount.ToString("N2"));
            doc.Operations.Add(new PrintDividerOperation('-'));
        }

        doc.AddLine(@"{\a1\Al}{\Ar}", "Ukupno poreza: ", report.TotalTaxAmount.ToString("0.00"));

        doc.Operations.Add(new CutOperation());

        return doc;
    }

    /// <summary>
    /// Rounds half away from zero instead of using the default banker's rounding. For example,
    /// 2.125 becomes 2.13 rather than 2.12, and -2.125 becomes -2.13.
    /// </summary>
    private static Decimal RoundMoney(decimal value, int decimalPlaces)
    {
        return Math.Round(value, decimalPlaces, MidpointRounding.AwayFromZero);
    }
}
