/*
 * Declares the storage contract for settings, items, tax rate groups, payment types, invoices,
 * users, measurement units, the licence and sale overviews, with every method returning a Task. It
 * can be disposed both synchronously and asynchronously, and it exposes the path of the database
 * it works on. In these signatures an invoice is written in two steps: SaveInvoice stores the
 * invoice together with its SDC request text and returns an int, and UpdateInvoice later takes an
 * invoice id along with the issue response and the SDC sign response.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Taxes;
using Esir.Api.Sdc;
using Esir.Api.User;
using Esir.Core.Licencing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esir.Core;

public interface IEsirPersistenceService : IAsyncDisposable, IDisposable
{
    string DatabasePath { get; }

    Task InitializeAsync();

    Task<EsirSettings> GetSettingsAsync();
    Task UpdateSettings(EsirSettings settings);

    /// <summary>
    /// When fullCheck is omitted it defaults to false; the outcome comes back as a string, not a
    /// bool.
    /// </summary>
    Task<string> HealthCheck(bool fullCheck = false);

    // EsirItem operations
    Task AddItem(EsirItem esirItem);
    Task RemoveItem(int id);
    Task UpdateItem(EsirItem esirItem);
    Task DeleteItems(IEnumerable<string> itemCodes);
    Task DeleteAllItems();

    Task<EsirItem> GetItemById(int id);
    Task<EsirItem> GetItemByCode(string code);
    Task<EsirItem> GetItemByExternalId(string externalId);
    Task<List<EsirItemGrid>> GetAllItems();
    Task<bool> BackupDatabase(string backupDataSource);
    Task UpdateTaxRateGroups(IEnumerable<EsirTaxRateGroup> taxRateGroups);
    Task<IEnumerable<EsirTaxRateGroup>> GetTaxRateConfiguration();
    Task<List<string>> GetCurrentTaxRatesLabels();

    Task AddPaymentType(EsirPaymentType type);
    Task DeletePaymentType(int paymentTypeId);
    Task UpdatePaymentType(EsirPaymentType paymentType);
    Task<List<EsirPaymentType>> GetAllPaymentTypes();

    Task<int> SaveInvoice(EsirInvoice invoice, string sdcRequest);
    Task<bool> UpdateInvoice(int invoiceId, IssueInvoiceResponse response, SignInvoiceResponse sdcResponse);
    Task<EsirInvoice> GetInvoiceByExternalRequestId(string externalRequestId);
    Task<EsirInvoice> GetInvoiceByRequestId(string externalRequestId);
    Task<EsirInvoice> GetEsirInvoice(int invoiceId);
    /// <summary>
    /// Both dates are optional, and fiscalOnly defaults to true when the argument is left out.
    /// </summary>
    Task<List<EsirInvoice>> GetEsirInvoices(DateTime? date, DateTime? dateTo, string cashier, bool fiscalOnly = true);
    Task<List<EsirInvoiceView>> SearchInvoices(EsirInvoiceFilters filters);
    Task<List<ReportItem>> GetPeriodicItemsReport(PeriodicDate periodicDate);

    Task<UserDTO> CheckIfUserExists(string username);
    Task<UserDTO> GetUser(UserDTO user);
    Task CreateUser(UserDTO user);
    Task DeleteUser(int id);
    Task<UserDTO> GetUserByName(string username);
    Task UpdateUser(UserDTO user);
    Task<List<UserDTO>> GetUsers(UserFilters filters);
    Task<List<UserDTO>> GetAllUsers();
    Task<List<EsirItemGrid>> GetInvoiceItems(int invoiceId);
    Task<List<IssuePaymentTypesGrid>> GetInvoicePaymentTypes(int invoiceId);
    Task<List<IssueTaxRatesGrid>> GetInvoiceTaxRates(int invoiceId);
    Task<EsirInvoice> GetEsirInvoiceByInvoiceNumber(string invoiceNumber);
    /// <summary>
    /// EsirLicencingService passes null here to drop a stored licence, and it treats a null result
    /// from GetLicence as having no licence.
    /// </summary>
    Task UpdateLicence(EsirLicenceInfo info);
    Task<EsirLicenceInfo> GetLicence();
    Task<List<MeasurementUnitDTO>> GetMeasurmentUnits();
    Task AddMeasurmentUnit(MeasurementUnit measurementUnit);
    Task DeleteMeasurmentUnit(int id);
    Task<MeasurementUnitDTO> GetMeasurmentUnit(int measurmentUnitId);
    Task UpdateMeasurmentUnit(MeasurementUnitDTO measurementUnit);

    Task<decimal> GetVoucherRemainingAmount(string invoiceNumber);
    Task<List<EsirSaleOverview>> GetEsirSaleOverview(EsirSaleOverviewRequest esirSaleOverviewRequest);
}
