/*
 * Renders an invoice to PDF and reads the text back out of the first page to check the receipt
 * lines. Reading back maps the glyph ids in the page's text operators to characters through each
 * font's ToUnicode table.
 */
using System.Text;
using System.Text.RegularExpressions;
using Esir.Api;
using Esir.Core.Printer;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace Esir.Tests.Printing;

public class PdfReportGeneratorTests
{
    [Fact]
    public void InvoicePdfHoldsTheReceiptLines()
    {
        var invoice = new EsirInvoicePrint
        {
            StartInvoiceText = "FISKALNI RAČUN", EndInvoiceText = "KRAJ FISKALNOG RAČUNA", Title = "PROMET - PRODAJA",
            Tin = "123456789", Cashier = "Ana", RequestedBy = "DEMO0001", SignedBy = "DEMO0001", TotalCounter = 7,
            TransactionTypeCounter = 5, InvoiceCounterExtension = "NS", TotalAmount = 230m, IsFiscalInvoice = true,
            IsSale = true, VerificationUrl = "http://localhost:7500/v/?vl=AbC",
            Items = { new EsirInvoiceItemPrint { Name = "Hleb", Labels = "A", MeasurementUnit = "kom", Quantity = 2, UnitPrice = 115m, TotalAmount = 230m } },
        };

        var pdf = new PdfReportGenerator().GeneratePdfInvoice(invoice);

        // A PDF file starts with the "%PDF" header bytes.
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        var text = ReadText(pdf);
        // The two signer ids and the total counter 7, joined by hyphens.
        Assert.Contains("DEMO0001-DEMO0001-7", text);
        // 2 × 115 = 230, written with a decimal comma; \s+ accepts any spacing between the label
        // and the amount.
        Assert.Matches(@"Ukupan iznos:\s+230,00", text);
        Assert.Contains("KRAJ FISKALNOG RAČUNA", text);
    }

    /// <summary>
    /// The text is drawn as glyph ids in (compressed) content streams; each font's ToUnicode map
    /// turns them back into characters.
    /// </summary>
    private static string ReadText(byte[] pdf)
    {
        // Only the first page is read.
        var page = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.ReadOnly).Pages[0];
        var glyphs = new Dictionary<string, char>();
        var fonts = page.Resources.Elements.GetDictionary("/Font");
        // Each font entry is an indirect reference to the font dictionary.
        foreach (var font in fonts.Elements.Values.Select(f => (PdfDictionary)((PdfReference)f).Value))
        {
            // UnfilteredValue gives the decompressed CMap. The regex reads three four-digit hex
            // groups and maps only the first glyph id of each group to the first character, so
            // "<0024><0024><0041>" maps glyph "0024" to 'A'. TryAdd keeps the first mapping when
            // fonts share an id.
            var map = Encoding.ASCII.GetString(((PdfDictionary)font.Elements.GetReference("/ToUnicode").Value).Stream.UnfilteredValue);
            foreach (Match m in Regex.Matches(map, "<(\\w{4})><\\w{4}><(\\w{4})>"))
                glyphs.TryAdd(m.Groups[1].Value, (char)Convert.ToInt32(m.Groups[2].Value, 16));
        }
        // The page content can be split over several streams; joining them in order keeps the
        // drawing sequence.
        var content = string.Concat(page.Contents.Elements.Select(c => Encoding.ASCII.GetString(((PdfDictionary)((PdfReference)c).Value).Stream.UnfilteredValue)));
        // Each hex string shown with Tj becomes one output line. Whitespace is stripped and the
        // digits are split into four-digit glyph ids; an id missing from the map throws
        // KeyNotFoundException.
        return string.Join("\n", Regex.Matches(content, @"<([0-9A-F\s]+)>\s*Tj").Select(m =>
            string.Concat(Regex.Replace(m.Groups[1].Value, @"\s", "").Chunk(4).Select(g => glyphs[new string(g)]))));
    }
}
