/*
 * Declares the operations the server offers: PIN checks, issuing and looking up invoices, tax
 * rates, items with CSV import and export, payment types, measurement units, settings,
 * certificates, printing and reports, licence checks, advance invoices, vouchers and sale
 * overviews. Only GetSettings and CreateErrorResponse are synchronous; every other member returns
 * a Task. Many names mirror IEsirPersistenceService or ISdcApiCalls, but some return types differ.
 * For example, GetLastSignedInvoice returns an IssueInvoiceResponse here, while the SDC call of
 * the same name returns a SignInvoiceResponse.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Api.Taxes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esir.Core
{
    public interface IEsirRequestProcessor
    {
        Task<string> VerifyPin(string pin);
        Task<IssueInvoiceResponse> IssueInvoice(IssueInvoiceRequest request);
        Task<IssueInvoiceResponse> GetLastSignedInvoice(string requestId);
        Task<string> Attention();
        Task<IEnumerable<TaxRateGroup>> GetAllTaxRates();
        Task<TaxRateGroup> GetCurrentTaxRates();
        Task<TaxRateGroup> GetSdcCurrentTaxRates();
        Task<EsirStatus> GetStatus();
        Task ImportItems(IEnumerable<EsirItem> items);
        Task DeleteItems(IEnumerable<string> itemCodes);
        Task UpdateTaxRateGroups(IEnumerable<EsirTaxRateGroup> model);
        Task<IEnumerable<EsirTaxRateGroup>> GetTaxRateConfiguration();
        Task AddItem(EsirItem item);
        Task DeleteItem(int id);
        Task UpdateItem(EsirItem item);
        Task DeleteAllItems();
        Task<EsirItem> GetItemById(int id);
        Task<List<EsirItemGrid>> GetAllItems();
        /// <summary>
        /// Takes the CSV content as a FileChunk, while ExportToCsv writes to a path that the caller
        /// supplies.
        /// </summary>
        Task ImportItemsCsv(FileChunk fileChunk);
        Task ExportToCsv(string path);
        Esir.Api.EsirSettings GetSettings();
        Task UpdateSettingsAsync(Esir.Api.EsirSettings settings);
        Task AddPaymentType(EsirPaymentType type);
        Task DeletePaymentType(int id);
        Task<List<EsirInvoiceView>> SearchInvoices(EsirInvoiceFilters filters);
        /// <summary>
        /// Turns an exception into an EsirErrorResponse synchronously.
        /// </summary>
        EsirErrorResponse CreateErrorResponse(Exception exception);
        Task UpdatePaymentType(EsirPaymentType paymentType);
        Task<List<EsirPaymentType>> GetAllPaymentTypes();
        Task<List<EsirItemGrid>> GetInvoiceItems(int InvoiceId);
        /// <summary>
        /// Both of these take an invoice id, matching GetInvoicePaymentTypes and GetInvoiceTaxRates
        /// in IEsirPersistenceService.
        /// </summary>
        Task<List<IssuePaymentTypesGrid>> GetPaymentTypesById(int InvoiceId);
        Task<List<IssueTaxRatesGrid>> GetTaxRatesById(int InvoiceId);
        Task<IEnumerable<CertificateInfo>> GetCertificates();
        Task<List<MeasurementUnitDTO>> GetMeasurementUnits();
        Task PrintDocument(int invoiceId);
        Task PrintingServiceAttention();
        Task PrintDailyReport(DateTime date);
        Task PrintPeriodicalReport(PeriodicDate periodicDate);
        Task PrintCashierReport(CashierReportParameters cashierReport);
        /// <summary>
        /// Returns a bool, whereas IEsirLicencingService.VerifyLicenceAsync returns no value and
        /// reports a rejected licence by throwing an exception.
        /// </summary>
        Task<bool> VerifyLicence(string licenceKey);
        Task ImportAndRemoveItems(ExternalEsirItems externalEsirItems);
        Task<EsirInvoicePreview> GetEsirInvoicePreview(int invoiceId);
        Task<EsirInvoicePrint> GetEsirInvoice(int invoiceId);
        /// <summary>
        /// Filters by PrinterType, unlike IPrintingService.GetPrinters, which takes no argument.
        /// </summary>
        Task<IEnumerable<PrinterInfo>> GetPrinters(PrinterType printerType);
        Task AddMeasurmentUnit(MeasurementUnitDTO measurementUnit);
        Task DeleteMeasurmentUnit(int id);
        Task<MeasurementUnitDTO> GetMeasurementUnit(int measurementUnitId);
        Task UpdateMeasurmentUnit(MeasurementUnitDTO measurementUnit);
        Task<PeriodicItemsReportModel> GetPeriodicItemsReport(PeriodicDate date);
        Task CashDrawerKickOut();

        Task<string> CheckIsInvoiceSigned(CheckIsInvoiceSignedRequest checkIsInvoiceSignedRequest);
        Task<TaxRateGroup[]> GetTaxRates();
        Task<TaxRateGroup[]> GetAndSaveTaxRates();
        Task<AdvanceInvoiceInfoDTO> GetAdvanceInvoiceInfoByRefDocNumber(string referentDocNumber);

        Task<LastAdvanceInvoice> GetLastAdvanceInvoice(string invoiceNumber);

        Task<decimal> GetVoucherRemainingAmount(string invoiceNumber);
        Task<List<EsirSaleOverview>> GetEsirSaleOverview(EsirSaleOverviewRequest saleOverviewRequest);
        /// <summary>
        /// Returns the export as a byte array and takes the same request type as
        /// GetEsirSaleOverview.
        /// </summary>
        Task<byte[]> ExportSaleOverviewToExcel(EsirSaleOverviewRequest saleOverviewRequest);
    }
}
