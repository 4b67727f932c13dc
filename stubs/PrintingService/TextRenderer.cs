/*
 * Turns one JSON document of line formats and printer operations into plain text, one line per
 * printed row, and lays out cells by width and alignment for the current paper mode. Where a
 * receipt printer would print graphics, cut paper or open a cash drawer, this stub only writes
 * text marks.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using QRCoder;

namespace PrintingService;

/// <summary>
/// Renders a text document (line formats plus operations, as ESIR's operation converter writes
/// them) into the lines a receipt printer would print.
/// </summary>
public class TextRenderer
{
    private readonly int _NormalWidth;
    private readonly int _CondensedWidth;
    private readonly ILogger _Logger;
    private readonly StringBuilder _Output = new();
    private int _Width;

    public TextRenderer(int normalWidth, int condensedWidth, ILogger logger)
    {
        _NormalWidth = normalWidth;
        _CondensedWidth = condensedWidth;
        _Logger = logger;
        _Width = normalWidth;
    }

    /// <summary>Case-insensitive property lookup; null when missing or JSON null.</summary>
    public static JsonElement? Property(JsonElement? element, string name)
    {
        if (element is not { ValueKind: JsonValueKind.Object } obj) return null;
        foreach (var p in obj.EnumerateObject())
        {
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind == JsonValueKind.Null ? null : p.Value;
        }
        return null;
    }

    public string Render(JsonElement? document)
    {
        var formats = Property(document, "lineFormats")?.EnumerateArray().Select(f => f.GetString() ?? "").ToList() ?? new List<string>();
        var operations = Property(document, "operations")?.EnumerateArray() ?? default;
        foreach (var operation in operations)
        {
            var type = Property(operation, "OperationType")?.GetString();
            var value = Property(operation, "OperationValue");
            switch (type)
            {
                case "PrintLineOperation":
                    var cells = Property(value, "CellValues")?.EnumerateArray().Select(c => c.GetString() ?? "").ToArray() ?? Array.Empty<string>();
                    PrintLine(formats[Property(value, "FormatIndex")?.GetInt32() ?? 0], cells);
                    break;
                case "PrintDividerOperation":
                    var divider = Property(value, "DividerChar")?.GetString();
                    Append(string.IsNullOrEmpty(divider) || divider[0] == '\0' ? "" : new string(divider[0], _Width));
                    break;
                case "LineFeedOperation":
                    for (int i = 0; i < (Property(value, "LineCount")?.GetInt32() ?? 0); i++) Append("");
                    break;
                case "SelectNormalModeOperation":
                    _Width = _NormalWidth;
                    break;
                case "SelectCondensedModeOperation":
                    _Width = _CondensedWidth;
                    break;
                case "PrintQRCodeOperation":
                    var text = Property(value, "Text")?.GetString() ?? "";
                    // The QR code becomes block-character art centred on the line, and its text is
                    // printed below it.
                    PrintQr(new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.L));
                    PrintLine(@"{\Ac\w1}", new[] { text });
                    break;
                case "PrintBytesQRCodeOperation":
                    PrintQr(new QRCodeGenerator().CreateQrCode(Property(value, "Bytes")?.GetBytesFromBase64() ?? Array.Empty<byte>(), QRCodeGenerator.ECCLevel.L));
                    break;
                case "PrintLogoOperation":
                    // Logos and images show only their index or size in brackets, and no bitmap
                    // data is read.
                    Append($"[LOGO {Property(value, "LogoIndex")?.GetInt32() ?? 0}]");
                    break;
                case "PrintImageOperation":
                    Append($"[IMAGE {Property(value, "Width")?.GetInt32() ?? 0}x{Property(value, "Height")?.GetInt32() ?? 0}]");
                    break;
                case "CutOperation":
                    Append(Property(value, "FullCut")?.GetBoolean() == true ? "=== full cut ===" : "--- cut ---");
                    break;
                case "EjectOperation":
                    Append("[EJECT]");
                    break;
                case "CashDrawerKickOutOperation":
                    Append("[CASH DRAWER KICK]");
                    // No drawer is opened; the kick is only marked in the text and logged.
                    _Logger.LogInformation("Cash drawer kicked out");
                    break;
                default:
                    throw new InvalidOperationException("Operation type " + type + " not implemented");
            }
        }
        return _Output.ToString();
    }

    private void Append(string line) => _Output.Append(line.TrimEnd(' ')).Append('\n');

    private void PrintQr(QRCodeData data)
    {
        foreach (var line in new AsciiQRCode(data).GetGraphicSmall(true, true, "\n").Split('\n'))
        {
            Append(line.PadLeft(line.Length + Math.Max(0, (_Width - line.Length) / 2)));
        }
    }

    /// <summary>
    /// Lays out one line: cells are {...} groups of codes (\Al \Ar \Ac alignment, \a1 width of the
    /// content, \pN N % of the line, \t<c> fill character, \w1 wrap; style codes are ignored).
    /// Fixed cells take their widths first, the others share the rest; with none, the last cell
    /// takes it.
    /// </summary>
    private void PrintLine(string format, string[] values)
    {
        var cells = Regex.Matches(format, @"\{([^}]*)\}").Select(m =>
        {
            var codes = m.Groups[1].Value.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            return (Align: codes.Where(c => c.StartsWith('A')).Select(c => c.Length > 1 ? c[1] : 'l').LastOrDefault('l'),
                Auto: codes.Contains("a1"),
                Fill: codes.Where(c => c.StartsWith('t') && c.Length > 1).Select(c => c[1]).FirstOrDefault(),
                Wrap: codes.Contains("w1"),
                Percent: codes.Where(c => c.StartsWith('p') && c.Length > 1).Select(c => int.Parse(c[1..])).FirstOrDefault());
        }).ToList();
        if (cells.Count == 0) return;
        var texts = cells.Select((_, i) => i < values.Length ? values[i] ?? "" : "").ToArray();

        var widths = new int[cells.Count];
        int used = 0;
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].Percent > 0) used += widths[i] = (int)Math.Round(_Width * cells[i].Percent / 100.0);
        }
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].Auto && cells[i].Percent == 0) used += widths[i] = Math.Min(texts[i].Length, Math.Max(0, _Width - used));
        }
        var flexible = Enumerable.Range(0, cells.Count).Where(i => !cells[i].Auto && cells[i].Percent == 0).ToList();
        int rest = Math.Max(0, _Width - used);
        if (flexible.Count == 0) widths[^1] += rest;
        for (int k = 0; k < flexible.Count; k++)
        {
            widths[flexible[k]] = rest / flexible.Count + (k < rest % flexible.Count ? 1 : 0);
        }

        var chunks = cells.Select((cell, i) => cell.Wrap && cell.Fill == default ? Wrap(texts[i], widths[i])
            : new List<string> { texts[i].Length > widths[i] ? texts[i][..widths[i]] : texts[i] }).ToList();
        int lineCount = chunks.Max(c => c.Count);
        for (int line = 0; line < lineCount; line++)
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
            Append(sb.ToString());
        }
    }

    /// <summary>Breaks text into pieces of at most width characters, at spaces where it can.</summary>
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
}
