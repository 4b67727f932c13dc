using System.Text;
using System.Text.RegularExpressions;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Print;
using Esir.Core.Printer.Documents;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QRCoder;

namespace Esir.Core.Printer;

/// <summary>
/// Makes the PDFs for a standard printer from the same layout ReportPrinter builds for the POS
/// printer: the text document's lines are laid out in 48 columns (64 condensed) and drawn in a
/// monospace font on A4 pages; a QR code is drawn from its modules.
/// </summary>
public class PdfReportGenerator : IReportGenerator
{
    private const int NORMAL_WIDTH = 48;
    private const int CONDENSED_WIDTH = 64;
    private const string FONT_NAME = "DejaVu Sans Mono";
    private const double FONT_SIZE = 10;
    private const double MARGIN = 50;

    public byte[] GeneratePdfInvoice(EsirInvoicePrint invoice)
    {
        return ToPdf(RenderLines(ReportPrinter.CreateTextDocumentFromInvoice(invoice, false)));
    }

    /// <summary>
    /// The print object names its period and cashier only in its title, so the heading that
    /// CreateDetailedReport builds from those dates (everything before its first '=' divider) is
    /// replaced by the title and the company lines.
    /// </summary>
    public byte[] GeneratePdfPrintReport(EsirReportPrint report)
    {
        var heading = new TextDocument();
        heading.AddLine(@"{\sb\t-}{\Ac\sb\a1}{\sb\t-} ", "", " NEFISKALNI ISEČAK ", "");
        heading.AddLine(@"{\Ac}", report.Tin);
        heading.AddLine(@"{\Ac}", report.OrganizationName);
        heading.AddLine(@"{\Ac}", report.Address);
        heading.AddLine(@"{\Ac}", report.City);
        heading.AddLine(@"{\Ac\sbh\w1}", report.EsirReportTitle);
        heading.AddLine(@"{\Al}{\Ar}", "Vreme štampanja", report.DatePrint);

        var body = ReportPrinter.CreateDetailedReport(new EsirInvoiceDetailedReport
        {
            OrganizationName = report.OrganizationName,
            Address = report.Address,
            City = report.City,
            Tin = report.Tin,
            AdvanceSale = report.AdvanceSale,
            AdvanceRefund = report.AdvanceRefund,
            AdvanceRealization = report.AdvanceRealization,
            TurnoverSale = report.TurnoverSale,
            TurnoverRefund = report.TurnoverRefund,
            TurnoverCancellation = report.TurnoverCancellation,
            AdvancedPaymentTypes = report.AdvancedPaymentTypes,
            AdvancedPaymentTypesTotal = report.AdvancedPaymentTypesTotal,
            PaymentTypesAmount = report.PaymentTypesAmount,
            PaymentTypesAmountTotal = report.PaymentTypesAmountTotal,
            CashBalance = report.CashBalance,
            InovicesTaxes = report.InovicesTaxes,
            TotalTaxAmount = report.TotalTaxAmount,
        });
        var firstDivider = body.Operations.FindIndex(o => o is PrintDividerOperation { DividerChar: '=' });

        var lines = RenderLines(heading);
        lines.AddRange(RenderLines(body, firstDivider));
        return ToPdf(lines);
    }

    /// <summary>
    /// Lays out the operations from index first on as printed lines; a line with a bold cell
    /// (\sb) is bold, and a QR code line carries its text.
    /// </summary>
    private static List<(string Text, bool Bold, bool Condensed, string? Qr)> RenderLines(TextDocument document, int first = 0)
    {
        var lines = new List<(string Text, bool Bold, bool Condensed, string? Qr)>();
        var condensed = false;
        foreach (var operation in document.Operations.Skip(first))
        {
            var width = condensed ? CONDENSED_WIDTH : NORMAL_WIDTH;
            switch (operation)
            {
                case PrintLineOperation line:
                    var format = document.LineFormats[line.FormatIndex];
                    lines.AddRange(LayoutLine(format, line.CellValues, width).Select(text => (text, format.Contains(@"\sb"), condensed, (string?)null)));
                    break;
                case PrintDividerOperation divider:
                    lines.Add((divider.DividerChar == '\0' ? "" : new string(divider.DividerChar, width), false, condensed, null));
                    break;
                case LineFeedOperation feed:
                    lines.AddRange(Enumerable.Repeat(("", false, condensed, (string?)null), feed.LineCount));
                    break;
                case PrintQRCodeOperation qr:
                    lines.Add(("", false, condensed, qr.Text));
                    break;
                case SelectNormalModeOperation:
                    condensed = false;
                    break;
                case SelectCondensedModeOperation:
                    condensed = true;
                    break;
            }
        }
        return lines;
    }

    /// <summary>
    /// Cells are {...} groups of codes: \Al \Ar \Ac align, \a1 takes the content's width, \pN
    /// takes N % of the line, \t&lt;c&gt; fills with c, \w1 wraps. Fixed cells take their widths
    /// first and the others share the rest; with none, the last cell takes it.
    /// </summary>
    private static List<string> LayoutLine(string format, string[] values, int width)
    {
        var cells = Regex.Matches(format, @"\{([^}]*)\}").Select(m =>
        {
            var codes = m.Groups[1].Value.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            return (Align: codes.Where(c => c.StartsWith('A') && c.Length > 1).Select(c => c[1]).LastOrDefault('l'),
                Auto: codes.Contains("a1"),
                Fill: codes.Where(c => c.StartsWith('t') && c.Length > 1).Select(c => c[1]).FirstOrDefault(),
                Wrap: codes.Contains("w1"),
                Percent: codes.Where(c => c.StartsWith('p') && c.Length > 1).Select(c => int.Parse(c[1..])).FirstOrDefault());
        }).ToList();
        if (cells.Count == 0) return new List<string>();
        var texts = cells.Select((_, i) => values != null && i < values.Length ? values[i] ?? "" : "").ToArray();

        var widths = new int[cells.Count];
        int used = 0;
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].Percent > 0) used += widths[i] = (int)Math.Round(width * cells[i].Percent / 100.0);
        }
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].Auto && cells[i].Percent == 0) used += widths[i] = Math.Min(texts[i].Length, Math.Max(0, width - used));
        }
        var flexible = Enumerable.Range(0, cells.Count).Where(i => !cells[i].Auto && cells[i].Percent == 0).ToList();
        int rest = Math.Max(0, width - used);
        if (flexible.Count == 0) widths[^1] += rest;
        for (int k = 0; k < flexible.Count; k++)
        {
            widths[flexible[k]] = rest / flexible.Count + (k < rest % flexible.Count ? 1 : 0);
        }

        var chunks = cells.Select((cell, i) => cell.Wrap && cell.Fill == default ? Wrap(texts[i], widths[i])
            : new List<string> { texts[i].Length > widths[i] ? texts[i][..widths[i]] : texts[i] }).ToList();
        var lines = new List<string>();
        for (int line = 0; line < chunks.Max(c => c.Count); line++)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < cells.Count; i++)
            {
                var text = line < chunks[i].Count ? chunks[i][line] : "";
                var fill = line == 0 && cells[i].Fill != default ? cells[i].Fill : ' ';
                int pad = widths[i] - text.Length;
                int left = cells[i].Align == 'r' ? pad : cells[i].Align == 'c' ? pad / 2 : 0;
                sb.Append(fill, left).Append(text).Append(fill, pad - left);
            }
            lines.Add(sb.ToString().TrimEnd());
        }
        return lines;
    }

    private static List<string> Wrap(string text, int width)
    {
        var lines = new List<string>();
        while (text.Length > width && width > 0)
        {
            int cut = text.LastIndexOf(' ', width);
            if (cut <= 0) cut = width;
            lines.Add(text[..cut].TrimEnd());
            text = text[cut..].TrimStart();
        }
        lines.Add(text);
        return lines;
    }

    /// <summary>
    /// Condensed lines use a smaller font so that both modes fill the same width.
    /// </summary>
    private static byte[] ToPdf(List<(string Text, bool Bold, bool Condensed, string? Qr)> lines)
    {
        using var pdf = new PdfDocument();
        PdfPage page = null;
        XGraphics graphics = null;
        double y = 0;
        foreach (var line in lines)
        {
            var size = line.Condensed ? FONT_SIZE * NORMAL_WIDTH / CONDENSED_WIDTH : FONT_SIZE;
            var qr = line.Qr == null ? null : new QRCodeGenerator().CreateQrCode(line.Qr, QRCodeGenerator.ECCLevel.L);
            var module = 2.0;
            var height = qr == null ? size * 1.2 : qr.ModuleMatrix.Count * module;
            if (page == null || y + height > page.Height.Point - MARGIN)
            {
                graphics?.Dispose();
                page = pdf.AddPage();
                graphics = XGraphics.FromPdfPage(page);
                y = MARGIN;
            }

            if (qr != null)
            {
                // Centred under the 48 columns of normal text (a monospace cell is 0.6 em wide).
                var left = MARGIN + (NORMAL_WIDTH * FONT_SIZE * 0.6 - qr.ModuleMatrix.Count * module) / 2;
                for (int row = 0; row < qr.ModuleMatrix.Count; row++)
                {
                    for (int col = 0; col < qr.ModuleMatrix[row].Count; col++)
                    {
                        if (qr.ModuleMatrix[row][col]) graphics.DrawRectangle(XBrushes.Black, left + col * module, y + row * module, module, module);
                    }
                }
            }
            else if (line.Text.Length > 0)
            {
                var font = new XFont(FONT_NAME, size, line.Bold ? XFontStyle.Bold : XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                graphics.DrawString(line.Text, font, XBrushes.Black, MARGIN, y, XStringFormats.TopLeft);
            }
            y += height;
        }
        if (page == null) pdf.AddPage();
        graphics?.Dispose();

        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }
}
