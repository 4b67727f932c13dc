/*
 * Declares every server request the pages make, one method each, so pages depend on this interface
 * and Program.cs binds it to EsirApiCalls once per scope. Methods returning a bare Task report
 * only success or failure, and the rest hand back the decoded answer. In EsirApiCalls an error
 * status becomes an exception, except in ExportSaleOverviewToExcel and PrintingServiceAttention,
 * which report failure as null and false.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.User;
using TaxRateGroup = Esir.Api.Sdc.TaxRateGroup;

namespace Esir.Client;

/// <summary>
/// The server's HTTP API as the pages call it.
/// </summary>
public interface IEsirApiCalls
{
    Task AddEsirItem(EsirItem item);
    Task AddPaymentType(EsirPaymentType paymentType);
    Task<string> CheckIsInvoiceSigned(CheckIsInvoiceSignedRequest request);
    Task CreatetMeasurementUnit(MeasurementUnitDTO measurementUnit);
    Task DeleteAllItems();
    Task DeleteMeasurmentUnit(int id);
    Task DeletePaymentType(int id);
    Task DeleteUser(int id);
    /// <summary>
    /// A failed export comes back as null, not as an exception.
    /// </summary>
    Task<byte[]?> ExportSaleOverviewToExcel(EsirSaleOverviewRequest request);
    Task ExportToCsv();
    Task<AdvanceInvoiceInfoDTO> GetAdvanceInvoiceInfoByRefDocNumber(string referentDocNumber);
    Task<List<EsirPaymentType>> GetAllPaymentTypes();
    Task<List<UserDTO>> GetAllUsers();
    Task<TaxRateGroup[]?> GetAndSaveTaxRates();
    Task<EsirInvoiceDetailedReport> GetCashierReport(CashierReportParameters parameters);
    Task<IEnumerable<CertificateInfo>> GetCertificates();
    Task<TaxRateGroup> GetCurrentTaxRates();
    Task<EsirInvoiceDetailedReport> GetDailyDetailedReport(DetailedReportRequest request);
    Task<EsirInvoicePreview?> GetEsirInvoice(int invoiceId);
    Task<EsirInvoicePrint?> GetEsirInvoicePrint(int invoiceId);
    Task<EsirItem> GetEsirItem(int id);
    Task<List<EsirItemGrid>> GetEsirItems();
    Task<List<EsirSaleOverview>> GetEsirSaleOverview(EsirSaleOverviewRequest request);
    Task<List<EsirItemGrid>> GetInvoiceItems(int invoiceId);
    Task<LastAdvanceInvoice?> GetLastAdvanceInvoice(string invoiceNumber);
    Task<MeasurementUnitDTO> GetMeasurementUnit(int? id);
    Task<List<MeasurementUnitDTO>> GetMeasurementUnits();
    Task<List<IssuePaymentTypesGrid>> GetPaymentTypesById(int invoiceId);
    Task<PeriodicItemsReportModel> GetPeriodicItemsReport(PeriodicDate periodicDate);
    /// <summary>
    /// The printer kind travels in the route by its enum name, such as Standard, not in a request
    /// body.
    /// </summary>
    Task<IEnumerable<PrinterInfo>> GetPrinters(PrinterType printerType);
    Task<EsirSettings> GetSettings();
    Task<EsirStatus> GetStatus();
    Task<TaxRateGroup[]?> GetTaxRates();
    Task<List<IssueTaxRatesGrid>> GetTaxRatesById(int invoiceId);
    Task<UserDTO> GetUser(string username);
    Task<List<UserDTO>> GetUsers(UserFilters filters);
    Task<decimal> GetVoucherRemainingAmount(string invoiceNumber);
    Task ImportExcel(FileChunk fileChunk);
    Task ImportItemsCsv(FileChunk fileChunk);
    Task<IssueInvoiceResponse> IssueInvoice(IssueInvoiceRequest request);
    Task PrintCashierReport(CashierReportParameters parameters);
    Task PrintDailyReport(DateTime date);
    Task PrintInvoice(int invoiceId);
    Task PrintPeriodicReport(PeriodicDate periodicDate);
    /// <summary>
    /// True for a success status; an error status gives false instead of throwing.
    /// </summary>
    Task<bool> PrintingServiceAttention();
    Task RemoveEsirItem(int id);
    Task<List<EsirInvoiceView>> SearchInvoices(EsirInvoiceFilters filters);
    Task UpdateEsirItem(EsirItem item);
    Task UpdateMeasurementUnit(MeasurementUnitDTO measurementUnit);
    Task UpdatePaymentType(EsirPaymentType paymentType);
    Task UpdateSettings(EsirSettings settings);
    Task UpdateUser(UserDTO user);
    /// <summary>
    /// Returns the device's answer as bare text, without surrounding quotes.
    /// </summary>
    Task<string> VerifyPin(string pin);
}
