/*
 * An ASP.NET Core API controller that exposes ESIR operations over HTTP, one route per action.
 * Almost every action passes its bound body or route value to the injected request processor and
 * wraps the result in a success response. The four report-building actions call the report service
 * instead. Exceptions from the processor reach the framework unchanged, except in Attention and
 * UpdateItem, which turn them into error results. Attention keeps a static, lock-guarded cache of
 * the last device check that all requests share, because a new controller instance serves each
 * request.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Core;
using Microsoft.AspNetCore.Mvc;

namespace Esir.Server.Controllers;

/// <summary>
/// Routes take the form controller/action, so GetStatus answers at GET Esir/GetStatus. An action
/// template such as "{requestId}" is appended to that route, giving Esir/GetLastSignedInvoice/abc.
/// </summary>
[Route("[controller]/[action]")]
[ApiController]
public class EsirController : ControllerBase
{
    /// <summary>
    /// Handles nearly every action: items, invoices, settings, tax rates, payment types, printing
    /// and the device itself.
    /// </summary>
    private readonly IEsirRequestProcessor _EsirRequestProcessor;
    /// <summary>
    /// Used only by CreateDailyReport, CreateCashierReport, GetPeriodicReport and
    /// CreateDetaildDailyReport.
    /// </summary>
    private readonly IReportService _ReportService;

    /// <summary>
    /// Length of the window in which Attention replays the cached result instead of calling the
    /// device again.
    /// </summary>
    private readonly TimeSpan _TimeOffset = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Static so the cache outlives the per-request controller. It starts at DateTime.MinValue, so
    /// the first Attention call after startup always reaches the device.
    /// </summary>
    private static DateTime _LastAttentionTime;
    /// <summary>
    /// Outcome of the last real device check: true means the device answered, false means it threw.
    /// </summary>
    private static bool _LastAttention;
    /// <summary>
    /// A SemaphoreSlim is used instead of a lock statement because the guarded section awaits the
    /// device call, and await is not allowed inside lock.
    /// </summary>
    private static readonly SemaphoreSlim _AttentionLock = new(1, 1);

    public EsirController(IEsirRequestProcessor esirRequestProcessor, IReportService reportService)
    {
        _EsirRequestProcessor = esirRequestProcessor;
        _ReportService = reportService;
    }

    [HttpPost]
    public async Task<IActionResult> UpdateSettings([FromBody] EsirSettings settings)
    {
        string res = "Settings updated";
        await _EsirRequestProcessor.UpdateSettingsAsync(settings);
        return Ok(res);
    }

    [HttpPost]
    public async Task<ActionResult<IssueInvoiceResponse>> IssueInvoice(IssueInvoiceRequest request)
    {
        var response = await _EsirRequestProcessor.IssueInvoice(request);
        return Ok(response);
    }

    /// <summary>
    /// requestId comes from the extra route segment, not from the query string or the body.
    /// </summary>
    [HttpGet("{requestId}")]
    public async Task<ActionResult<IssueInvoiceResponse>> GetLastSignedInvoice(string requestId)
    {
        var response = await _EsirRequestProcessor.GetLastSignedInvoice(requestId);
        return Ok(response);
    }

    [HttpGet]
    public async Task<ActionResult<EsirStatus>> GetStatus()
    {
        var status = await _EsirRequestProcessor.GetStatus();
        return Ok(status);
    }

    [HttpGet]
    public ActionResult<EsirSettings> GetSettings()
    {
        // Synchronous, unlike its neighbours, because the processor returns the settings directly
        // rather than as a task.
        return Ok(_EsirRequestProcessor.GetSettings());
    }

    [HttpGet]
    public async Task<ActionResult<IEnumerable<Api.Sdc.TaxRateGroup>>> GetAllTaxRates()
    {
        var response = await _EsirRequestProcessor.GetAllTaxRates();
        return Ok(response);
    }

    [HttpGet]
    public async Task<ActionResult<Api.Sdc.TaxRateGroup>> GetCurrentTaxRates()
    {
        var response = await _EsirRequestProcessor.GetCurrentTaxRates();
        return Ok( response);
    }

    /// <summary>
    /// This call is not cached, unlike Attention, so every request reaches the processor.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult> PrintingServiceAttention()
    {
        await _EsirRequestProcessor.PrintingServiceAttention();
        return Ok();
    }

    /// <summary>
    /// A [FromBody] DateTime must be sent as a JSON date string.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult> PrintDailyReport([FromBody] DateTime date)
    {
        await _EsirRequestProcessor.PrintDailyReport(date);
        return Ok();
    }

    [HttpPost]
    public async Task<ActionResult> PrintPeriodicReport([FromBody] PeriodicDate periodicDate)
    {
        await _EsirRequestProcessor.PrintPeriodicalReport(periodicDate);
        return Ok();
    }

    [HttpPost]
    public async Task<ActionResult> PrintCashierReport([FromBody] CashierReportParameters cashierReport)
    {
        await _EsirRequestProcessor.PrintCashierReport(cashierReport);
        return Ok();
    }

    [HttpPost]
    public async Task<ActionResult> PrintDocument([FromBody] int invoiceId)
    {
        await _EsirRequestProcessor.PrintDocument(invoiceId);
        return Ok();
    }

    [HttpGet]
    public async Task<ActionResult> Attention()
    {
        // One request at a time reads or refreshes the cached status, so the time and the result
        // stay a pair and only one request reaches the device.
        await _AttentionLock.WaitAsync();
        try
        {
            // Example: the last check ran at 10:00:00. A call at 10:00:10 sees 10:00:15 >=
            // 10:00:10 and replays the cached result. A call at 10:00:16 goes on to the device.
            if (_LastAttentionTime + _TimeOffset >= DateTime.Now)
            {
                // A cached failure is replayed as 400 too, so a failing device is not queried
                // again until the window ends.
                return _LastAttention ? Ok() : BadRequest();
            }

            try
            {
                // The semaphore is still held here, so concurrent callers wait and then read this
                // call's result from the cache.
                await _EsirRequestProcessor.Attention();
                // The timestamp is taken after the device answers, so the window starts at
                // completion, not at arrival.
                _LastAttentionTime = DateTime.Now;
                _LastAttention = true;
                return Ok();
            }
            catch (Exception)
            {
                // Any exception counts as a failed check, and its details are not passed to the
                // client. The time is still recorded so the failure is cached for the same window.
                _LastAttention = false;
                _LastAttentionTime = DateTime.Now;
                return BadRequest();
            }
        }
        finally
        {
            // Releasing in finally covers the early cached return and any exception. A missed
            // release would block every later Attention request.
            _AttentionLock.Release();
        }
    }

    [HttpPost]
    public async Task<IActionResult> ImportAndRemoveItems([FromBody] ExternalEsirItems externalEsirItems)
    {
        await _EsirRequestProcessor.ImportAndRemoveItems(externalEsirItems);
        return Ok();
    }


    [HttpPost]
    public async Task<IActionResult> AddItem(EsirItem item)
    {
        await _EsirRequestProcessor.AddItem(item);
        return Ok();
    }



    [HttpPost]
    public async Task<ActionResult> DeleteItem([FromBody] int id)
    {
        await _EsirRequestProcessor.DeleteItem(id);
        // Returns 202 Accepted rather than 200, just as UpdateItem does.
        return Accepted();
    }

    [HttpGet]
    public async Task<IActionResult> GetAllItems()
    {
        var items = await _EsirRequestProcessor.GetAllItems();
        return Ok(items);
    }

    [HttpGet]
    public async Task<IActionResult> DeleteAllItems()
    {
        await _EsirRequestProcessor.DeleteAllItems();
        return Ok();
    }

    /// <summary>
    /// This is a POST even though it only reads: the id travels as a bare JSON number in the body.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> GetItemById([FromBody] int id)
    {
        var item = await _EsirRequestProcessor.GetItemById(id);
        return Ok(item);
    }


    [HttpPost]
    public async Task<IActionResult> UpdateItem(EsirItem item)
    {
        try
        {
            await _EsirRequestProcessor.UpdateItem(item);
            return Accepted();
        }
        catch (Exception e)
        {
            // Problem() yields a 500 ProblemDetails response whose detail is the exception
            // message, so the client sees the processor's error text.
            return Problem(e.Message);
        }
    }

    [HttpGet]
    public async Task<IActionResult> GetMeasurmentUnits()
    {
        var measurmentUnits = await _EsirRequestProcessor.GetMeasurementUnits();
        return Ok(measurmentUnits);
    }

    [HttpPost]
    public async Task<IActionResult> ImportItems(ImportItems request)
    {
        // Only the Items collection of the request reaches the processor.
        await _EsirRequestProcessor.ImportItems(request.Items);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> DeleteItems(DeleteItems request)
    {
        // Only the ItemCodes collection is forwarded; items are addressed by code here, not by id.
        await _EsirRequestProcessor.DeleteItems(request.ItemCodes);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> ImportItemsCsv([FromBody] FileChunk FileChunk)
    {
        // Receives one chunk per request; any joining of chunks happens in the processor.
        await _EsirRequestProcessor.ImportItemsCsv(FileChunk);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> UpdateTaxGroups(Esir.Api.Taxes.EsirTaxRateGroup[] group)
    {
        await _EsirRequestProcessor.UpdateTaxRateGroups(group);
        return Ok();
    }


    [HttpGet]
    public async Task<ActionResult<IEnumerable<Esir.Api.Taxes.EsirTaxRateGroup>>> GetTaxRateConfiguration()
    {
        var response = await _EsirRequestProcessor.GetTaxRateConfiguration();
        return Ok(response);
    }

    [HttpGet]
    public async Task<IActionResult> ExportToCsv()
    {
        // The name carries the local time to the second in the yyyyMMddHHmmss pattern, so exported
        // files sort by creation time.
        var outputFile = "Export_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
        // CreateDirectory returns the existing directory when it is already there, so the Files
        // folder under the working directory is made once and reused.
        var csv = Path.Combine(Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "Files")).FullName, outputFile);
        await _EsirRequestProcessor.ExportToCsv(csv);
        // PhysicalFile streams the file from disk with outputFile as the download name. The file
        // stays in the Files folder after the response.
        return PhysicalFile(csv, "text/csv", outputFile);
    }


    [HttpPost]
    public async Task<IActionResult> AddPaymentType(EsirPaymentType type)
    {
        await _EsirRequestProcessor.AddPaymentType(type);
        return Ok();
    }


    [HttpPost]
    public async Task<IActionResult> SearchInvoices([FromBody] EsirInvoiceFilters filters)
    {
        var invoices = await _EsirRequestProcessor.SearchInvoices(filters);
        return Ok(invoices);
    }

    [HttpPost]
    public async Task<IActionResult> CreateDailyReport([FromBody] DateTime dateFrom)
    {
        // Report-building actions return report data in the response, while the Print* actions
        // above only trigger printing and return an empty 200.
        var report = await _ReportService.GetDailyReport(dateFrom);
        return Ok(report);
    }


    [HttpPost]
    public async Task<IActionResult> CreateCashierReport([FromBody] CashierReportParameters cashierFilter)
    {
        var report = await _ReportService.GetCashierReport(cashierFilter);
        return Ok(report);
    }


    [HttpPost]
    public async Task<IActionResult> GetPeriodicReport([FromBody] PeriodicDate periodicReport)
    {
        var report = await _ReportService.GetPeriodicalReport(periodicReport);
        return Ok(report);
    }

    [HttpPost]
    public async Task<IActionResult> UpdatePaymentType(EsirPaymentType paymentType)
    {
        await _EsirRequestProcessor.UpdatePaymentType(paymentType);
        return Ok();
    }

    [HttpGet]
    public async Task<ActionResult<List<EsirPaymentType>>> GetAllPaymentTypes()
    {
        var paymentTypes = await _EsirRequestProcessor.GetAllPaymentTypes();
        return Ok(paymentTypes);
    }

    [HttpPost]
    public async Task<ActionResult> DeletePaymentType([FromBody] int paymentTypeId)
    {
        await _EsirRequestProcessor.DeletePaymentType(paymentTypeId);
        return Ok();
    }


    [HttpPost]
    public async Task<ActionResult<List<EsirItemGrid>>> GetInvoiceItems([FromBody] int InvoiceId)
    {
        var data = await _EsirRequestProcessor.GetInvoiceItems(InvoiceId);
        return Ok(data);
    }

    [HttpPost]
    public async Task<ActionResult<List<IssuePaymentTypesGrid>>> GetPaymentTypesById([FromBody] int InvoiceId)
    {
        var data = await _EsirRequestProcessor.GetPaymentTypesById(InvoiceId);
        return Ok(data);
    }

    [HttpPost]
    public async Task<ActionResult<List<IssueTaxRatesGrid>>> GetTaxRatesById([FromBody] int InvoiceId)
    {
        var data = await _EsirRequestProcessor.GetTaxRatesById(InvoiceId);
        return Ok(data);
    }

    /// <summary>
    /// A [FromBody] string must be sent as a quoted JSON string literal, not as raw text.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> VerifyPin([FromBody] string pin)
    {
        var result = await _EsirRequestProcessor.VerifyPin(pin);
        return Ok(result);
    }

    [HttpGet]
    public async Task<ActionResult<IEnumerable<CertificateInfo>>> GetCertificates()
    {
        var result = await _EsirRequestProcessor.GetCertificates();
        return Ok(result);
    }

    /// <summary>
    /// printerType is bound from the route segment. Enum binding accepts either the member name or
    /// its numeric value.
    /// </summary>
    [HttpGet("{printerType}")]
    public async Task<ActionResult<IEnumerable<PrinterInfo>>> GetPrinters(PrinterType printerType)
    {
        var result = await _EsirRequestProcessor.GetPrinters(printerType);
        return Ok(result);
    }


    /// <summary>
    /// Like VerifyPin, the key must arrive as a JSON string literal. The processor's result is
    /// returned as is.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> VerifyLicence([FromBody] string liceceKey)
    {
        var res = await _EsirRequestProcessor.VerifyLicence(liceceKey);
        return Ok(res);
    }

    [HttpPost]
    public async Task<IActionResult> GetEsirInvoicePreview([FromBody] int invoiceId)
    {
        var result = await _EsirRequestProcessor.GetEsirInvoicePreview(invoiceId);

        // A missing preview gives 404. GetEsirInvoice below has no such check and returns whatever
        // the processor gives.
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }


    [HttpPost]
    public async Task<IActionResult> GetEsirInvoice([FromBody] int invoiceId)
    {
        var result = await _EsirRequestProcessor.GetEsirInvoice(invoiceId);
        return Ok(result);
    }

    [HttpPost]
    public async Task<IActionResult> CreateMeasurementUnit([FromBody] MeasurementUnitDTO measurementUnit)
    {
        await _EsirRequestProcessor.AddMeasurmentUnit(measurementUnit);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> GetMeasurmentUnit([FromBody] int? measurmentUnitId)
    {
        // A null or missing body id becomes 0 through GetValueOrDefault before it reaches the
        // processor.
        var result = await _EsirRequestProcessor.GetMeasurementUnit(measurmentUnitId.GetValueOrDefault());
        return Ok(result);
    }

    /// <summary>
    /// This DELETE reads its id from the request body, so clients must send a JSON number body with
    /// the DELETE.
    /// </summary>
    [HttpDelete]
    public async Task<IActionResult> DeleteMeasurmentUnit([FromBody] int measurmentUnitId)
    {
        await _EsirRequestProcessor.DeleteMeasurmentUnit(measurmentUnitId);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> UpdateMeasurementUnit([FromBody] MeasurementUnitDTO measurmentUnit)
    {
        await _EsirRequestProcessor.UpdateMeasurmentUnit(measurmentUnit);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> GetPeriodicItemsReport([FromBody] PeriodicDate periodicDate)
    {
        var report = await _EsirRequestProcessor.GetPeriodicItemsReport(periodicDate);
        return Ok(report);
    }

    [HttpGet]
    public async Task<ActionResult> CashDrawerKickOut()
    {
        await _EsirRequestProcessor.CashDrawerKickOut();
        return Ok();
    }

    [HttpPost]
    public async Task<ActionResult<string>> CheckIsInvoiceSigned([FromBody] CheckIsInvoiceSignedRequest checkIsInvoiceSigned)
    {
        var check  = await _EsirRequestProcessor.CheckIsInvoiceSigned(checkIsInvoiceSigned);
        return Ok(check);
    }

    /// <summary>
    /// The detailed report comes from the report service, not from the processor.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult> CreateDetaildDailyReport([FromBody] DetailedReportRequest detailedDailyReportRequest)
    {
        EsirInvoiceDetailedReport detailedDailyReport = new();
        try
        {
            detailedDailyReport = await _ReportService.GetDetailedReport(detailedDailyReportRequest);
        }
        catch (Exception)
        {
            // The failure reaches the client as an error response, not as an empty report.
            throw;
        }
        return Ok(detailedDailyReport);
    }

    [HttpGet]
    public async Task<IActionResult> GetTaxRates() 
    {
        var taxRates = await _EsirRequestProcessor.GetTaxRates();
        return Ok(taxRates);
    }

    [HttpGet]
    public async Task<IActionResult> GetAndSaveTaxRates() 
    {
        // Unlike GetTaxRates, this path fetches tax rates and also stores them through the
        // processor.
        var taxRates = await _EsirRequestProcessor.GetAndSaveTaxRates();
        return Ok(taxRates);
    }


    [HttpPost]
    public async Task<IActionResult> GetAdvanceInvoiceInfoByRefDocNumber([FromBody] string referentDocNumber)
    {
        var invoices = await _EsirRequestProcessor.GetAdvanceInvoiceInfoByRefDocNumber(referentDocNumber);
        return Ok(invoices);
    }

    [HttpPost]
    public async Task<IActionResult> GetLastAdvanceInvoice([FromBody] string? invoiceNumber)
    {
        var invoice = await _EsirRequestProcessor.GetLastAdvanceInvoice(invoiceNumber);
        // No matching advance invoice gives 404 rather than an empty 200.
        if (invoice == null)
            return NotFound();
        return Ok(invoice);
    }

    [HttpPost]
    public async  Task<IActionResult> GetVoucherRemainingAmount([FromBody] string invoiceNumber)
    {
        // The decimal is serialized as a bare JSON number.
        decimal info=await _EsirRequestProcessor.GetVoucherRemainingAmount(invoiceNumber);  
        return Ok(info);   
    }

    [HttpPost]
    public async Task<IActionResult> GetEsirSaleOverview([FromBody] EsirSaleOverviewRequest date)
    {
        var overview = await _EsirRequestProcessor.GetEsirSaleOverview(date);
        return Ok(overview);
    }

    [HttpPost]
    public async Task<IActionResult> ExportSaleOverviewToExcel([FromBody] EsirSaleOverviewRequest date) 
    {
        // With no download name, the file is sent without a Content-Disposition filename, and the
        // client picks the name.
        var overview = await _EsirRequestProcessor.ExportSaleOverviewToExcel(date); 
        // Returning the Excel file as a response  
        return File(overview, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
    }  
}
