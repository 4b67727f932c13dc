// Stand-in for the outside printing service that drives the POS receipt printer: it takes the
// text documents ESIR posts to /printing/PrintDocument and renders each into a text file.
using System.Net;
using System.Text;
using System.Text.Json;
using PrintingService;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    builder.WebHost.UseUrls("http://localhost:7560");
}
var app = builder.Build();

var outputFolder = Environment.GetEnvironmentVariable("PRINTING_OUTPUT_DIR")
    ?? Path.Combine(Path.GetTempPath(), "EsirPrintingService");
Directory.CreateDirectory(outputFolder);
app.Logger.LogInformation("Printed documents are written to {Folder}", outputFolder);
Console.WriteLine($"Output folder: {outputFolder}");

// Printer name -> columns in normal and condensed mode (80 mm and 58 mm paper).
var printers = new Dictionary<string, (int Normal, int Condensed)>
{
    ["TEXT-48"] = (48, 64),
    ["TEXT-32"] = (32, 42),
};
var lastDocuments = new List<(string File, string Text)>();

app.MapPost("/printing/PrintDocument", async (HttpRequest request) =>
{
    JsonDocument json;
    try
    {
        json = await JsonDocument.ParseAsync(request.Body);
    }
    catch (JsonException e)
    {
        return Results.BadRequest(new { printed = false, error = e.Message });
    }

    var root = json.RootElement;
    var printerName = TextRenderer.Property(root, "printerName")?.GetString()?.Trim();
    var widths = printers.TryGetValue(printerName ?? "", out var w) ? w : printers["TEXT-48"];
    var document = TextRenderer.Property(root, "document");
    string text;
    try
    {
        text = new TextRenderer(widths.Normal, widths.Condensed, app.Logger).Render(document);
    }
    catch (Exception e)
    {
        return Results.BadRequest(new { printed = false, error = e.Message });
    }

    var name = string.IsNullOrEmpty(printerName) ? "default" : string.Concat(printerName.Split(Path.GetInvalidFileNameChars()));
    var file = Path.Combine(outputFolder, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}_{name}.txt");
    await File.WriteAllTextAsync(file, text, new UTF8Encoding(false));
    app.Logger.LogInformation("Printed on {Printer} into {File}", name, file);
    lock (lastDocuments)
    {
        lastDocuments.Insert(0, (file, text));
        if (lastDocuments.Count > 10) lastDocuments.RemoveAt(10);
    }
    return Results.Ok(new { printed = true, file });
});

app.MapGet("/printing/Attention", () => Results.Text("OK"));

// The list is the two fixed names above, not the printers attached to this machine.
app.MapGet("/printing/GetPrinters", () => printers.Keys.Select(n => new { name = n }));

app.MapGet("/", () =>
{
    var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta http-equiv=\"refresh\" content=\"10\">"
        + "<title>Servis za štampu</title></head><body style=\"font-family:sans-serif\"><h3>Servis za štampu (zamena)</h3><p>Štampači: ");
    html.Append(WebUtility.HtmlEncode(string.Join(", ", printers.Keys)));
    html.Append("</p><p>Folder: ").Append(WebUtility.HtmlEncode(outputFolder)).Append("</p><h4>Poslednji dokumenti</h4>");
    lock (lastDocuments)
    {
        if (lastDocuments.Count == 0) html.Append("<p>Nema odštampanih dokumenata.</p>");
        foreach (var (file, text) in lastDocuments)
        {
            html.Append("<p>").Append(WebUtility.HtmlEncode(Path.GetFileName(file))).Append("</p><pre style=\"background:#f4f4f4;display:inline-block;padding:8px\">")
                .Append(WebUtility.HtmlEncode(text)).Append("</pre>");
        }
    }
    return Results.Content(html.Append("</body></html>").ToString(), "text/html; charset=utf-8");
});

app.Run();
