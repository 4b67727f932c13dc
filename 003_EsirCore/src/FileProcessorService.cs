/*
 * Runs a polling loop that, while file mode is enabled in settings, takes request files one at a
 * time from the input folder and parses them. It hands each recognised request type to the request
 * processor and has the response processor write the result, then moves the request file to the
 * output folder. Locked files are left for a later pass, and files with invalid names go to an
 * Invalid subfolder. A failure while handling a file is written as an error response file beside
 * the moved request, then logged by the outer handler, and the loop goes on until cancellation.
 */
using System.Text;
using Microsoft.Extensions.Logging;

namespace Esir.Core;

public class FileProcessorService : IFileProcessorService
{
    /// <summary>
    /// Fallback pause in seconds between passes, used when the configured FileProcessingInterval is
    /// zero or negative.
    /// </summary>
    private const int DEFAULT_RETRY_INTERVAL_SECONDS = 2;
    private readonly ILogger<FileProcessorService> _Logger;
    private IEsirSettingsService _SettingsService;
    private readonly IEsirRequestProcessor _RequestProcessor;
    /// <summary>
    /// Path of the file handled in the current pass; the error handler below also reads it to move
    /// the request and name the error response.
    /// </summary>
    private string _FileForProcessing;

    public FileProcessorService(
        IEsirSettingsService sdcPlusSettingsService
        , IEsirRequestProcessor esirRequestProcessor
        , ILogger<FileProcessorService> logger
        )
    {
        _Logger = logger;
        _SettingsService = sdcPlusSettingsService;
        _RequestProcessor = esirRequestProcessor;
    }

    /// <summary>
    /// Loops until the token is cancelled; each pass calls GetSettings again, so the pass works
    /// with whatever settings it returns at that moment.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        _Logger.LogInformation("File processor STARTED");

        while (!ct.IsCancellationRequested)
        {
            try
            {
                var settings = _SettingsService.GetSettings();
                if (settings.FileModeEnabled)
                {
                    string inputFolder = settings.InputFolder;

                    // EnumerateFileSystemEntries also counts subfolders, so a folder holding only
                    // subfolders passes this check and is then caught by the null check below.
                    if (Directory.Exists(inputFolder) && Directory.EnumerateFileSystemEntries(inputFolder).Any())
                    {
                        // Only top-level files are listed; sorting the paths with the default
                        // string comparer and taking the first handles one file per pass, lowest
                        // name first, e.g. a.req before b.req.
                        _FileForProcessing = Directory.GetFiles(inputFolder).OrderBy(f => f).FirstOrDefault();

                        // These continue statements jump straight to the next pass, skipping both
                        // the interval delay and the 100 ms pause, so a missing or locked file is
                        // rechecked at once.
                        if (_FileForProcessing == null)
                        {
                            continue;
                        }

                        // A file another process still holds open, or one that has vanished,
                        // counts as locked and stays in place for a later pass.
                        if (FileUtils.IsFileLocked(new FileInfo(_FileForProcessing)))
                        {
                            _Logger.LogWarning("File locked: " + _FileForProcessing);
                            continue;
                        }

                        // A name that is not non-whitespace characters ending in .req is moved to
                        // the Invalid subfolder of the output folder, and no response file is
                        // written for it.
                        if (!FileUtils.FileNameValid(_FileForProcessing, out string errorMsg))
                        {
                            _Logger.LogError("Invalid file name: " + _FileForProcessing);

                            FileUtils.MoveToInvalid(_FileForProcessing, settings);

                            continue;
                        }

                        _Logger.LogInformation("Processing file: " + _FileForProcessing);

                        object request;

                        try
                        {
                            // Opened without sharing so nothing else writes the file during
                            // parsing; the stream is disposed before dispatch, so the file is no
                            // longer held open when it is moved afterwards.
                            using (FileStream fs = File.Open(_FileForProcessing, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                var parser = new Parser(fs);
                                request = parser.Parse();
                            }

                            // When the parser returns null nothing is dispatched and the move
                            // below is skipped too, so the file stays in the input folder and is
                            // parsed again on a later pass.
                            if (request != null)
                            {
                                // Each type check is a separate if, not an else-if chain; a
                                // request whose type matches none of them gets no response written
                                // but is still moved to output.
                                if (request is Esir.Api.IssueInvoiceRequest input)
                                {
                                    _Logger.LogDebug("Request 'IssueInvoice' received");
                                    var issueInvoiceResponse = await _RequestProcessor.IssueInvoice(input);
                                    ResponseProcessor.ProcessCreateInvoiceResponse(issueInvoiceResponse, _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.Sdc.GetLastSignedInvoice getLastSignedInvoice)
                                {
                                    _Logger.LogDebug("Request 'GetLastSignedInvoice' received");
                                    // Only the RequestId of the parsed request is passed on, and
                                    // the result is written by the same invoice response handler
                                    // that IssueInvoice uses.
                                    var issueInvoiceResponse = await _RequestProcessor.GetLastSignedInvoice(getLastSignedInvoice.RequestId);
                                    ResponseProcessor.ProcessCreateInvoiceResponse(issueInvoiceResponse, _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.Sdc.VerifyPin vpReq)
                                {
                                    _Logger.LogDebug("Request 'VerifyPin' received");
                                    var verifyPinResponse = await _RequestProcessor.VerifyPin(vpReq.VPIN);
                                    ResponseProcessor.ProcessVerifyPinResponse(verifyPinResponse, _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.Sdc.Attention)
                                {
                                    // Any result of this call is not used; the response step gets
                                    // only the file path and settings.
                                    await _RequestProcessor.Attention();
                                    ResponseProcessor.ProcessAttentionResponse(_FileForProcessing, settings);
                                }

                                if (request is Esir.Api.GetEsirStatus)
                                {
                                    _Logger.LogDebug("Request 'GetStatus' received");
                                    var getStatusResponse = await _RequestProcessor.GetStatus();
                                    ResponseProcessor.ProcessGetStatusResponse(getStatusResponse, _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.GetCurrentTaxRates)
                                {
                                    _Logger.LogDebug("Request 'GetCurrentTaxRates' received");
                                    var currentTaxRatesResponse = await _RequestProcessor.GetSdcCurrentTaxRates();
                                    ResponseProcessor.ProcessGetCurrentTaxRatesResponse(currentTaxRatesResponse, _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.GetAllTaxRates)
                                {
                                    _Logger.LogDebug("Request 'GetAllTaxRates' received");
                                    var allTaxRatesResponse = await _RequestProcessor.GetAllTaxRates();
                                    ResponseProcessor.ProcessGetAllTaxRatesResponse(allTaxRatesResponse.ToArray(), _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.ImportItems importItemsRequest)
                                {
                                    _Logger.LogDebug("Request 'ImportItems' received");
                                    await _RequestProcessor.ImportItems(importItemsRequest.Items);
                                    ResponseProcessor.ProcessImportItemsResponse(_FileForProcessing, settings);
                                }

                                if (request is Esir.Api.DeleteItems deleteItemsRequest)
                                {
                                    _Logger.LogDebug("Request 'DeleteItems' received");
                                    await _RequestProcessor.DeleteItems(deleteItemsRequest.ItemCodes);
                                    ResponseProcessor.ProcessDeleteItemsResponse(_FileForProcessing, settings);
                                }

                                if (request is Esir.Api.PrintDailyReport printDailyReportRequest)
                                {
                                    _Logger.LogDebug("Request 'PrintDailyReport' received");

                                    await _RequestProcessor.PrintDailyReport(printDailyReportRequest.DateFrom);
                                    ResponseProcessor.ProcessPrintDailyReportResponse(_FileForProcessing, settings);
                                }

                                if (request is Esir.Api.PrintPeriodicReport printPeriodicReportRequest)
                                {
                                    _Logger.LogDebug("Request 'PrintPeriodicReport' received");

                                    // The request's DateFrom and DateTo are copied into a
                                    // PeriodicDate; the items report below builds one the same way
                                    // and passes its result on to the response writer.
                                    await _RequestProcessor.PrintPeriodicalReport(new Api.Invoice.PeriodicDate
                                    {
                                        DateFrom = printPeriodicReportRequest.DateFrom,
                                        DateTo = printPeriodicReportRequest.DateTo
                                    });
                                    ResponseProcessor.ProcessPrintPeriodicReportResponse(_FileForProcessing, settings);
                                }

                                if (request is Esir.Api.Invoice.CashierReportParameters printCashierReport)
                                {
                                    _Logger.LogDebug("Request 'PrintCashierReport' received");

                                    await _RequestProcessor.PrintCashierReport(printCashierReport);
                                    ResponseProcessor.ProcessPrintCashierReportResponse(_FileForProcessing, settings);
                                }

                                if (request is Esir.Api.Invoice.ItemsReport itemsReport)
                                {
                                    _Logger.LogDebug("Request 'ItemsReport' received");

                                    var itemsReportCsv = await _RequestProcessor.GetPeriodicItemsReport(new Api.Invoice.PeriodicDate
                                    {
                                        DateFrom = itemsReport.DateFrom,
                                        DateTo = itemsReport.DateTo
                                    });
                                    ResponseProcessor.ProcessGetPeriodicItemsReportResponse(itemsReportCsv, _FileForProcessing, settings);
                                }

                                if (request is Esir.Api.Invoice.CashDrawerKickOut)
                                {
                                    // A drawer kick-out is only sent when the printer type is
                                    // PosPrinter. Otherwise a failure response is written, and the
                                    // request is still moved to output.
                                    if (settings.PrinterType == Esir.Api.PrinterType.PosPrinter)
                                    {
                                        _Logger.LogDebug("Request 'CashDrawerKickOut' received");

                                        await _RequestProcessor.CashDrawerKickOut();
                                        ResponseProcessor.ProcessCashDrawerKickOutResponse(_FileForProcessing, settings);
                                    }
                                    else
                                    {
                                        ResponseProcessor.ProcessCashDrawerKickOutResponseFailed(_FileForProcessing, settings);
                                    }
                                }

                                // Reached for recognised and unrecognised requests alike; no error
                                // content is passed, so MoveToOutput only moves the .req file and
                                // writes no .rsp.
                                FileUtils.MoveToOutput(_FileForProcessing, settings);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from parsing, dispatch, response writing or the move
                            // above lands here; it becomes an error response file and is rethrown,
                            // so the outer handler logs it and the interval delay is skipped.
                            var errorResponse = _RequestProcessor.CreateErrorResponse(ex);
                            // The response is key-value lines: Error with an empty value, Message,
                            // Code, then a Details count followed by one Detail line each, e.g.
                            // two details give Details 2 and two Detail lines.
                            var sb = new StringBuilder();
                            sb.AppendLine(ResponseProcessor.GetKeyValueLine("Error", ""));
                            sb.AppendLine(ResponseProcessor.GetKeyValueLine("Message", errorResponse.Message));
                            sb.AppendLine(ResponseProcessor.GetKeyValueLine("Code", errorResponse.Code));
                            if (errorResponse.Details.Length > 0)
                            {
                                sb.AppendLine(ResponseProcessor.GetKeyValueLine("Details", errorResponse.Details.Length.ToString()));
                                foreach (string detail in errorResponse.Details)
                                {
                                    sb.AppendLine(ResponseProcessor.GetKeyValueLine("Detail", detail));
                                }
                            }

                            // Moves the request and writes this text as the request name with .rsp
                            // in the output folder; if this call throws, e.g. with no output
                            // folder set, that exception replaces the original and the file stays
                            // in input.
                            FileUtils.MoveToOutput(_FileForProcessing, settings, sb.ToString());
                            throw;
                        }
                        finally
                        {
                            request = null;
                        }
                    }

                    // FileProcessingInterval is in seconds: 5 gives a 5000 ms wait, while 0 or a
                    // negative value falls back to 2000 ms. It runs after a handled file and also
                    // when the input folder is missing or empty.
                    await Task.Delay(((settings?.FileProcessingInterval ?? 0) <= 0 ? DEFAULT_RETRY_INTERVAL_SECONDS : settings.FileProcessingInterval) * 1000, ct);
                }
            }
            catch (Exception ex)
            {
                // Logging and carrying on keeps one failing file or settings error from ending the
                // loop; the next pass follows the 100 ms pause.
                _Logger.LogError(ex, "File processing service exception");
            }

            // This 100 ms pause runs on every pass that reaches it, including when file mode is
            // off, so in that state settings are checked about ten times a second.
            await Task.Delay(100, ct);
        }

        _Logger.LogInformation("File processor STOPPED");
    }
}
