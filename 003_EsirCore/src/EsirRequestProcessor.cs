/*
 * Sits between callers and the fiscal services: it validates requests, forwards them to the SDC
 * client, persistence, licencing, status, report and printing services, and maps between API
 * models and stored models. Issuing an invoice is the central path. Guard checks run first, then
 * the invoice is saved with its serialized SDC request before signing, the SDC response is written
 * back, and printing and catalogue import run as best-effort steps. Invoices that were saved but
 * never got an SDC date are completed later by GetLastSignedInvoice or CheckIsInvoiceSigned, which
 * ask the SDC for the signed result using the stored request id. The print methods all choose a
 * PDF path for Standard printers or a text-document path through the printing service, based on
 * the stored PrinterType. The class has no mutable state of its own; all fields are readonly
 * services.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Api.Taxes;
using Esir.Core.Exceptions;
using Esir.Core.Licencing;
using Esir.Core.Models;
using Esir.Core.Printer;
using Esir.Core.Printer.Documents;
using Esir.Core.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Esir.Core
{
    /// <summary>
    /// Implements IEsirRequestProcessor. Every public method delegates to the injected services
    /// held in the readonly fields below, so its behaviour depends entirely on what was injected.
    /// </summary>
    public class EsirRequestProcessor : IEsirRequestProcessor
    {
        private readonly ILogger<EsirRequestProcessor> _Logger;
        private readonly ISdcApiCalls _SdcApiCalls;
        private readonly IEsirPersistenceService _PersistanceService;
        private readonly IEsirSettingsService _EsirSettingsService;
        private readonly IEsirAppSettingsService _EsirAppSettingsService;
        private readonly ICertificateRepo _CertificateRepo;
        private readonly IEsirQrCodeGenerator _QrCodeGenerator;
        /// <summary>
        /// Receives text documents for non-Standard printers, lists POS printers and answers
        /// attention checks.
        /// </summary>
        private readonly IPrintingService _PrintingService;
        private readonly IEsirLicencingService _EsirLicencingService;
        private readonly IReportService _ReportService;
        private readonly IReportGenerator _ReportGenerator;
        /// <summary>
        /// Local printer used for the PDF path when PrinterType is Standard. Calls to it go through
        /// ?., so a null instance makes those prints do nothing without raising an error.
        /// </summary>
        private readonly IPrinter _Printer;
        private readonly IEsirStatusService _EsirStatusService;
        private readonly IEsirLoggingControllerService _EsirLoggingControllerService;
        public EsirRequestProcessor(
            ILogger<EsirRequestProcessor> logger,
            ISdcApiCalls sdcApiCalls,
            IEsirPersistenceService persistanceService,
            IEsirSettingsService esirSettingsService,
            IEsirAppSettingsService esirAppSettingsService,
            ICertificateRepo certificateRepo,
            IPrintingService printingService,
            IEsirQrCodeGenerator esirQrCodeGenerator,
            IEsirLicencingService esirLicencingService,
            IEsirStatusService esirStatusService, 
            IReportService reportService, 
            IReportGenerator reportGenerator,
            IPrinter printer,
            IEsirLoggingControllerService esirLoggingControllerService)
        {
            _Logger = logger;
            _SdcApiCalls = sdcApiCalls;
            _PersistanceService = persistanceService;
            _EsirSettingsService = esirSettingsService;
            _EsirAppSettingsService = esirAppSettingsService;
            _CertificateRepo = certificateRepo;
            _QrCodeGenerator = esirQrCodeGenerator;
            _PrintingService = printingService;
            _EsirLicencingService = esirLicencingService;
            _ReportService = reportService;
            _ReportGenerator = reportGenerator;
            _Printer = printer;
            _EsirStatusService = esirStatusService;
            _EsirLoggingControllerService = esirLoggingControllerService;
        }

        /// <summary>
        /// Leaves every service field null, so any method that reaches a service throws
        /// NullReferenceException on an instance built this way.
        /// </summary>
        public EsirRequestProcessor()
        {
        }

        /// <summary>
        /// Validation runs before persistence, so an invalid item raises EsirValidationException
        /// with the validator's messages and nothing is written. Unlike ImportItems, this method
        /// makes no duplicate check by code or ExternalId.
        /// </summary>
        public async Task AddItem(EsirItem item)
        {   if (!ModelValidator.IsValid(item, out string errorMessages))
            {
                throw new EsirValidationException(errorMessages);
            }

            await _PersistanceService.AddItem(item);
        }

        /// <summary>
        /// Pings the SDC; IssueInvoice uses the same call as its reachability check.
        /// </summary>
        public async Task<string> Attention() => await _SdcApiCalls.Attention();


        /// <summary>
        /// Writes every stored item as semicolon-separated text to path, replacing any existing
        /// file there. Labels are joined with '|' inside one column. Each data row ends with an
        /// extra ';' after ExternalId that the header line lacks. Values are formatted by
        /// interpolation, so UnitPrice uses the current culture's decimal format.
        /// </summary>
        public async Task ExportToCsv(string path)
        {

            var Items = await _PersistanceService.GetAllItems();

            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.WriteLine($"Gtin;Name;Code;UnitPrice;MeasurementUnit;Labels;ExternalId");

                foreach (var item in Items)
                {
                    writer.WriteLine($"{item.Gtin};{item.Name};{item.Code};{item.UnitPrice};{item.MeasurementUnit};{string.Join("|", item.Labels)};{item.ExternalId};");
                }
            }
        }

        /// <summary>
        /// Takes AllTaxRates from the SDC status, maps them to stored tax groups and hands them to
        /// UpdateTaxRateGroups. IssueInvoice calls this when no current tax labels are stored
        /// locally.
        /// </summary>
        public async Task UpdateTaxRatesFromSdc()
        {
            EsirTaxRateGroup[] tax = Mapper.Map((await _SdcApiCalls.GetStatus())?.AllTaxRates);

            await UpdateTaxRateGroups(tax);
        }

        public async Task<IEnumerable<TaxRateGroup>> GetAllTaxRates()
        {
            return Mapper.Map(await _PersistanceService.GetTaxRateConfiguration());
        }

        /// <summary>
        /// The stored group with the latest ValidFrom counts as current. There is no comparison
        /// with the present time, so a group whose ValidFrom is later than another's wins even if
        /// that date has not yet arrived.
        /// </summary>
        public async Task<TaxRateGroup?> GetCurrentTaxRates()
        {
            return Mapper.Map((await _PersistanceService.GetTaxRateConfiguration())
                .OrderByDescending(x => x.ValidFrom)
                .FirstOrDefault());
        }

        /// <summary>
        /// Yields null when the SDC status is null; GetAndSaveTaxRates replaces that null with an
        /// empty array.
        /// </summary>
        private async Task<IEnumerable<TaxRateGroup>?> GetSdcAllTaxRates() =>
            (await _SdcApiCalls.GetStatus())?.AllTaxRates;

        /// <summary>
        /// Returns the SDC's own current rates. GetAndSaveTaxRates falls back to the newest of all
        /// groups when this is null.
        /// </summary>
        public async Task<TaxRateGroup?> GetSdcCurrentTaxRates() =>
            (await _SdcApiCalls.GetStatus())?.CurrentTaxRates;

        /// <summary>
        /// Combines the two settings sources. Everything comes from the settings service except
        /// DBPath, which is read from the app settings store, so callers see both as one model.
        /// </summary>
        public Esir.Api.EsirSettings GetSettings()
        {
            var dbSettings = _EsirSettingsService.GetSettings();
            var appSettings = _EsirAppSettingsService.LoadSettings();

            var model = Mapper.Map(dbSettings);
            model.DBPath = appSettings.DBPath;

            return model;
        }

        /// <summary>
        /// Splits one settings model back into its two stores in a fixed order: validation, then
        /// DBPath to app settings, then the remaining fields to persistence, then the log level,
        /// then a settings refresh. A validation failure stops before anything is written. A
        /// failure later on can leave DBPath updated while the database values are not.
        /// </summary>
        public async Task UpdateSettingsAsync(Esir.Api.EsirSettings settings)
        {
            if (!ModelValidator.IsValid(settings, out string message))
            {
                throw new EsirValidationException(message);
            }
           
            // Only DBPath lives in the app settings store; GetSettings reads it back from there.
            _EsirAppSettingsService.UpdateSettings(new EsirAppSettings()
            {
                DBPath = settings.DBPath
            });

            // Field-by-field copy into the stored settings entity. A setting added to the API
            // model must also be listed here, or it is not saved.
            var dbSettings = new EsirSettings
            {
                FileModeEnabled = settings.FileModeEnabled,
                SdcServicePort = settings.SdcServicePort,
                FileProcessingInterval = settings.FileProcessingInterval,
                InputFolder = settings.InputFolder,
                OutputFolder = settings.OutputFolder,
                LogLevel = settings.LogLevel,
                LogPath = settings.LogPath,
                Port = settings.Port,
                SdcServiceHost = settings.SdcServiceHost,
                PrintingServiceHost = settings.PrintingServiceHost,
                PrintingServicePort = settings.PrintingServicePort,
                SdcType = settings.SdcType,
                VsdcPac = settings.VsdcPac,
                VsdcServiceUrl = settings.VsdcServiceUrl,
                VsdcCertificateThumb = settings.VsdcCertificateThumb,
                PrinterType = settings.PrinterType,
                PrinterName = settings.PrinterName,
                TextAfter = settings.TextAfter,
                TextBefore = settings.TextBefore,
                UseTemplate = settings.UseTemplate,
                AutoCashDrawerKickOut = settings.AutoCashDrawerKickOut,
                AppendCodeToEsirItemName = settings.AppendCodeToEsirItemName
            };

            await _PersistanceService.UpdateSettings(dbSettings);
            // Applies the new log level to the running logger straight away.
            _EsirLoggingControllerService.UpdateServerLogLevel(settings.LogLevel);
            // Called last, after both stores have been written.
            await _EsirSettingsService.RefreshSettingsAsync();
        }

        public async Task<EsirStatus> GetStatus()
        {
            return await _EsirStatusService.GetStatus();
        }

        /// <summary>
        /// Issues one fiscal invoice. The guard checks run in order (SDC reachable, licence usable,
        /// no PIN pending, tax labels known, request valid, voucher shape), and each fails with its
        /// own exception before anything is stored. The invoice is then saved with the serialized
        /// SDC request, signed by the SDC, and updated with the signing result. Printing and
        /// catalogue import follow; their failures are only logged, so a response is returned once
        /// SignInvoice and UpdateInvoice succeed.
        /// </summary>
        public async Task<IssueInvoiceResponse> IssueInvoice(IssueInvoiceRequest request)
        {
            _Logger.LogInformation("Issue invoice started");
            _Logger.LogDebug("Issue invoice request {@Request}", request);
            try
            {
                // Any exception from the ping, whatever its cause, becomes an
                // EsirConnectionException naming the configured SDC URL. The original exception is
                // only logged.
                await _SdcApiCalls.Attention();
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "Failed to connect to Sdc. {0}", ex.Message);
                throw new EsirConnectionException("Greška, LPFR nije dostupan! (" + _SdcApiCalls.SdcServiceUrl + ")");
            }
            
            // The licence state is evaluated at the local clock time. Invalid and Unknown block
            // issuing; every other state lets it through.
            var licenceState = _EsirLicencingService.GetInfo().GetState(DateTime.Now);
            if (licenceState == EsirLicenceState.Invalid || licenceState == EsirLicenceState.Unknown)
            {
                throw new EsirInvalidLicenceException($"Izdavanje računa nije moguće. Neispravan status licence ({licenceState}).");
            }
            // A pending PIN on the SDC blocks issuing; VerifyPin is the call that supplies the
            // PIN.
            var sdcStatus = await _EsirStatusService.GetStatus();
            if (sdcStatus.IsPinRequired)
            {
                throw new EsirValidationException("Izdavanje računa nije moguće.Unesite pin.");
            }
            // Blank or whitespace referent numbers become null before validation and mapping, so
            // they are sent to the SDC and stored as absent rather than as empty text.
            if (string.IsNullOrWhiteSpace(request.ReferentDocumentNumber))
            {
                request.ReferentDocumentNumber = null;
            }
            // The stored labels of the current tax rates feed the request validator. When the
            // store has none, tax rates are pulled from the SDC once and the labels are read
            // again. If that still yields none, validation runs with an empty set.
            var currentTaxLabels = await GetCurrentTaxRatesLabels();
            if (!currentTaxLabels.Any())
            {
                await UpdateTaxRatesFromSdc();
                currentTaxLabels = await GetCurrentTaxRatesLabels();
            }
            if (!ModelValidator.IsValid(request, out string errorMessages, currentTaxLabels))
            {
                throw new EsirValidationException(errorMessages);
            }
            // Any item whose name carries one of the prefixes checked in CheckIsVoucher marks the
            // whole invoice as a voucher. A voucher invoice may then hold only one item.
            bool isVoucher = CheckIsVoucher(request.Items);
            if (isVoucher)
            {
                if (request.Items.Count() > 1)
                {
                    throw new EsirValidationException("Jednonamesnki vaučer ne sme imati više od jedne stavke");
                }
            }
            // A caller-supplied TotalPaidAmount is kept. Only when it is null is it set to the sum
            // of payment amounts, each passed through EsirUtils.RoundToDecimals with 2. From here
            // on it is non-null, which the later .Value relies on.
            request.TotalPaidAmount ??= request.Payment.Sum(p => EsirUtils.RoundToDecimals(p.Amount, 2));
            var totalItemsAmount = request.Items.Sum(item => EsirUtils.RoundToDecimals(item.TotalAmount, 2));
            var advancePaymentAmount = request.AdvancedPaymentAmount ?? 0m;
            // This is the change owed: advance plus paid amount minus item total. Example: items
            // 1100, payments cash 1000 and card 200, no advance gives 0 + (1200 − 1100) = 100.
            // SetSdcPayments then takes that 100 off the cash payment.
            decimal? totalReturnAmount = advancePaymentAmount + (request.TotalPaidAmount - totalItemsAmount);
            // A fresh id in the hyphen-free "N" format ties the stored invoice to this SDC
            // request. GetLastSignedInvoice and CheckIsInvoiceSigned send it to the SDC when the
            // stored invoice still has no SDC date.
            var requestId = Guid.NewGuid().ToString("N");
            // The SDC request gets payments reduced by the change through SetSdcPayments. The
            // stored invoice below keeps the caller's unreduced payments via GetEsirPayments.
            // SetSdcPayments copies before reducing, so request.Payment itself is left unchanged.
            // The option flags are sent as the strings "1" and "0".
            var sdcRequest = new SignInvoiceRequest
            {
                RequestId = requestId,
                AcceptLanguages = request.AcceptLanguages,
                Invoice = new SignInvoice
                {
                    BuyerCostCenterId = request.BuyerCostCenterId,
                    BuyerId = request.BuyerId,
                    Cashier = request.Cashier,
                    DateAndTimeOfIssue = request.DateAndTimeOfIssue,
                    InvoiceNumber = EsirInfo.EsirNumber,
                    InvoiceType = request.InvoiceType,
                    TransactionType = request.TransactionType,
                    ReferentDocumentDT = request.ReferentDocumentDT,
                    ReferentDocumentNumber = request.ReferentDocumentNumber,
                    Items = Mapper.Map(request.Items).ToArray(),
                    Payment = SetSdcPayments(request.Payment, totalReturnAmount.Value),
                    Options = new SignInvoiceOptions { OmitQRCodeGen = "1", OmitTextualRepresentation = "0" },
                },
            };
            // The invoice and its serialized SDC request are stored before signing. An SDC failure
            // after this point therefore leaves a saved invoice with no SDC date, which the lookup
            // methods can complete later. The returned id keys the update, the print and the
            // response.
            var invoiceId = await _PersistanceService.SaveInvoice(
                new EsirInvoice
                {
                    AcceptLanguages = request.AcceptLanguages,
                    BuyerCostCenterId = request.BuyerCostCenterId,
                    BuyerId = request.BuyerId,
                    Cashier = request.Cashier,
                    DateTimeOfIssue = request.DateAndTimeOfIssue,
                    EsirInvoiceNumber = EsirInfo.EsirNumber,
                    InvoiceType = request.InvoiceType,
                    TransactionType = request.TransactionType,
                    ReferentDocumentDateTime = request.ReferentDocumentDT,
                    ReferentDocumentNumber = request.ReferentDocumentNumber,
                    TextBefore = request.TextBefore,
                    TextAfter = request.TextAfter,
                    RequestId = requestId,
                    ExternalRequestId = request.RequestId,
                    Items = GetEsirItems(request.Items),
                    Payment = GetEsirPayments(request.Payment),
                    ExternalInvoiceNumber = request.InvoiceNumber,
                    AdvancedPaymentAmount = request.AdvancedPaymentAmount,
                    AdvancedPaymentTaxAmount = request.AdvancedPaymentTaxAmount,
                    TotalPaidAmount = request.TotalPaidAmount,
                    Created = DateTime.Now,
                    IsVoucher = isVoucher,
                },
                EsirJsonSerializer.Serialize(sdcRequest)!);
            // Exceptions from signing propagate to the caller unchanged, and the saved invoice
            // stays without signing data.
            var response = await _SdcApiCalls.SignInvoice(sdcRequest);
            // Maps the signature into the response; UpdateInvoice stores it together with the raw
            // SDC response.
            var responseForUpdate = IssueInvoiceUpdate(invoiceId, response);

            await _PersistanceService.UpdateInvoice(invoiceId, responseForUpdate, response);
            // InvoiceSentToPrinter is set only after UpdateInvoice has run. In the returned
            // response it reports whether PrintDocument finished without throwing.
            try
            {
                responseForUpdate.InvoiceSentToPrinter = true;
                await PrintDocument(invoiceId);
            }
            catch (Exception ex)
            {
                responseForUpdate.InvoiceSentToPrinter = false;
                _Logger.LogError(ex, "Failed to print invoice " + responseForUpdate.InvoiceNumber);
            }
            // Adds invoice items that are not yet in the catalogue. Validation errors thrown by
            // ImportItems end up here and are only logged; items added before that throw stay
            // added.
            try
            {
                await ImportInvoiceItems(request.Items);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "Failed to import invoice items. Invoice No. " + responseForUpdate.InvoiceNumber + ".");
            }

            _Logger.LogInformation("Issue invoice finished");

            return responseForUpdate;
        }

        /// <summary>
        /// True when any item's name starts with "20:", "21:", "22:" or "23:". Matching uses the
        /// culture-sensitive StartsWith(string), and every Name must be non-null.
        /// </summary>
        private bool CheckIsVoucher(InvoiceItem[] items)
        {
            return
            items.Any(x => x.Name.StartsWith("20:")
                        || x.Name.StartsWith("21:")
                        || x.Name.StartsWith("22:")
                        || x.Name.StartsWith("23:"));
        }

        /// <summary>
        /// Returns the input array itself when there is no change to give (totalReturnAmount zero
        /// or negative). Otherwise it copies each payment into a new object and subtracts the
        /// change from the first cash payment, or from the first payment of any type when none is
        /// cash. Example: card 500 and cash 700 with change 100 give card 500 and cash 600. Card
        /// 600 alone with change 100 gives card 500. An empty array comes back empty.
        /// </summary>
        private SignInvoicePayment[] SetSdcPayments(SignInvoicePayment[] payments, decimal totalReturnAmount)
        {
            if (totalReturnAmount <= 0)
            {
                return payments;
            }

            // The copies leave the caller's payment objects untouched, which IssueInvoice needs
            // because it stores request.Payment unreduced.
            List<SignInvoicePayment> sdcPayments = new(payments.Length);

            for (int i = 0; i < payments.Length; i++)
            {
                sdcPayments.Add(new SignInvoicePayment
                {
                    Amount = payments[i].Amount,
                    PaymentType = payments[i].PaymentType
                });
            }

            var cashPayment = sdcPayments.FirstOrDefault(x => x.PaymentType == PaymentType.Cash) ?? sdcPayments.FirstOrDefault();

            if (cashPayment is not null)
            {
                cashPayment.Amount -= totalReturnAmount;
            }

            return sdcPayments.ToArray();
        }

        /// <summary>
        /// Converts API items to stored invoice items and wraps each label string in its own label
        /// entity; Labels must be non-null.
        /// </summary>
        private EsirInvoiceItem[] GetEsirItems(InvoiceItem[] items)
        {
            var invoiceItems = new List<EsirInvoiceItem>();
            foreach (var item in items)
            {
                invoiceItems.Add(new EsirInvoiceItem
                {
                    Gtin = item.Gtin,
                    MeasurementUnit = item.MeasurementUnit,
                    Name = item.Name,
                    Quantity = item.Quantity,
                    TotalAmount = item.TotalAmount,
                    UnitPrice = item.UnitPrice,
                    Labels = item.Labels.Select(l => new EsirInvoiceItemLabels() { Label = l }).ToArray(),
                    Code = item.Code
                });
            }
            return invoiceItems.ToArray();
        }
        /// <summary>
        /// Turns invoice lines into catalogue items, dropping quantity and totals, and runs them
        /// through ImportItems. ExternalId is left empty here, so only items with no stored match
        /// by Code are added.
        /// </summary>
        private async Task ImportInvoiceItems(InvoiceItem[] items)
        {
            var esirItems = new List<EsirItem>();
            foreach (var item in items)
            {
                esirItems.Add(
                    new EsirItem()
                    {
                        Code = item.Code,
                        Gtin = item.Gtin,
                        Labels = item.Labels,
                        MeasurementUnit = item.MeasurementUnit,
                        Name = item.Name,
                        UnitPrice = item.UnitPrice
                    }
                );
            }
            await ImportItems(esirItems);
        }

        /// <summary>
        /// Looks the invoice up by the caller's external request id. If it has no SDC date yet, the
        /// method asks the SDC for the signature using the internal RequestId, stores the result
        /// and reloads the invoice. Payment and tax rows are then read separately and attached
        /// before mapping to the response. A missing invoice, or an unsigned one the SDC does not
        /// return, ends in a plain Exception.
        /// </summary>
        public async Task<IssueInvoiceResponse> GetLastSignedInvoice(string requestId)
        {
            var invoice = await _PersistanceService.GetInvoiceByExternalRequestId(requestId);
            if (invoice is null)
            {
                throw new Exception("Greška, pri pretrazi računa");
            }

            if (string.IsNullOrEmpty(invoice.SdcDateTime))
            {
                var response = await _SdcApiCalls.GetLastSignedInvoice(invoice.RequestId);
                if (response is not null)
                {
                    var resultForDB = IssueInvoiceUpdate(invoice.Id, response);
                    await _PersistanceService.UpdateInvoice(invoice.Id, resultForDB, response);
                    invoice = await _PersistanceService.GetInvoiceByExternalRequestId(requestId);
                }
                else
                {
                    throw new Exception("Greška, pri pretrazi računa");
                }
            }

            // The loaded invoice is rebuilt with its payment and tax rows before mapping. Each
            // stored payment type is cast to the PaymentType enum.
            var paymentTypes = await _PersistanceService.GetInvoicePaymentTypes(invoice.Id);

            invoice.Payment = (paymentTypes.Select(p => new EsirInvoicePayments() { Amount = p.Amount, PaymentType = (PaymentType)p.PaymentType, InvoiceId = invoice.Id })).ToArray();

            var taxRates = await _PersistanceService.GetInvoiceTaxRates(invoice.Id);

            invoice.TaxItems = (taxRates.Select(x => new EsirInvoiceTaxes()
            {
                Amount = x.TaxAmount,
                Rate = x.TaxRate,
                Label = x.TaxLabel,
                CategoryName = x.TaxCategoryName,
                CategoryType = x.TaxCategoryType,
                InvoiceId = invoice.Id,
            })).ToArray();

            return new IssueInvoiceResponse
            {
                InvoiceId = invoice.Id,
                InvoiceCounterExtension = invoice.InvoiceCounterExtension,
                RequestedBy = invoice.RequestedBy,
                SdcDateTime = invoice.SdcDateTime,
                SignedBy = invoice.SignedBy,
                TotalAmount = invoice.TotalAmount,
                TotalCounter = invoice.TotalCounter,
                TransactionTypeCounter = invoice.TransactionTypeCounter,
                VerificationUrl = invoice.VerificationUrl,
                TaxItems = (invoice.TaxItems!.Select(item => new SignInvoiceTaxItem()
                {
                    Amount = item.Amount,
                    CategoryName = item.CategoryName,
                    CategoryType = item.CategoryType,
                    Label = item.Label,
                    Rate = item.Rate
                })).ToArray(),
                Tin = invoice.Tin,
                City = invoice.City,
                Address = invoice.Address,
                OrganizationName = invoice.OrganizationName,
                LocationName = invoice.LocationName
            };
        }

        /// <summary>
        /// Performs the same completion step as GetLastSignedInvoice, but keyed by the internal
        /// RequestId. The update is written under checkIsInvoiceSigned.InvoiceId, so the caller
        /// must pass the id that belongs to that RequestId. An already signed invoice returns at
        /// once without calling the SDC. The result is the invoice's TotalCounter as text.
        /// </summary>
        public async Task<string> CheckIsInvoiceSigned(CheckIsInvoiceSignedRequest checkIsInvoiceSigned)
        {
            _Logger.LogInformation("CheckIsInvoiceSigned start");
            var invoice = await _PersistanceService.GetInvoiceByRequestId(checkIsInvoiceSigned.RequestId);
            if (invoice is null)
            {
                throw new Exception("Račun nije pronađen RequestId: " + checkIsInvoiceSigned.RequestId);
            }

            SignInvoiceResponse? response = null;
            if (string.IsNullOrEmpty(invoice.SdcDateTime))
            {
                // Any SDC failure is logged and replaced by a generic exception asking to check
                // the connection. The original is not kept as the inner exception.
                try
                {
                    response = await _SdcApiCalls.GetLastSignedInvoice(checkIsInvoiceSigned.RequestId);
                }
                catch (Exception ex)
                {
                    _Logger.LogError(ex, ex.Message);
                    throw new Exception("Proverite konekciju sa lpfr-om");
                }
                if (response is not null)
                {
                    var resultForDB = IssueInvoiceUpdate(checkIsInvoiceSigned.InvoiceId, response);
                    await _PersistanceService.UpdateInvoice(checkIsInvoiceSigned.InvoiceId, resultForDB, response!);

                    invoice = await _PersistanceService.GetInvoiceByRequestId(checkIsInvoiceSigned.RequestId);
                }
                else
                {
                    _Logger.LogInformation("Račun nije pronađen RequestId: " + checkIsInvoiceSigned.RequestId);
                    throw new Exception("Račun nije pronađen");
                }
                _Logger.LogInformation("CheckIsInvoiceSigned end");
            }
            return invoice.TotalCounter.ToString();
        }

        /// <summary>
        /// Copies the signing fields into the API response; the SDC's District becomes City and
        /// BusinessName becomes OrganizationName. Nothing is saved here; callers pass the result to
        /// UpdateInvoice.
        /// </summary>
        private IssueInvoiceResponse IssueInvoiceUpdate(int invoiceId, SignInvoiceResponse signedInvoice)
        {
            var resultForDB = new IssueInvoiceResponse
            {
                InvoiceCounterExtension = signedInvoice.InvoiceCounterExtension,
                RequestedBy = signedInvoice.RequestedBy,
                SdcDateTime = signedInvoice.SdcDateTime,
                SignedBy = signedInvoice.SignedBy,
                TotalAmount = signedInvoice.TotalAmount,
                TotalCounter = signedInvoice.TotalCounter,
                TransactionTypeCounter = signedInvoice.TransactionTypeCounter,
                VerificationUrl = signedInvoice.VerificationUrl,
                TaxItems = signedInvoice.TaxItems,
                Tin = signedInvoice.Tin,
                City = signedInvoice.District,
                Address = signedInvoice.Address,
                LocationName = signedInvoice.LocationName,
                OrganizationName = signedInvoice.BusinessName,
                InvoiceId = invoiceId,
            };

            return resultForDB;
        }

        public async Task DeleteItem(int id)
        {
            await _PersistanceService.RemoveItem(id);
        }

        /// <summary>
        /// An empty GTIN is normalised to null before validation; a whitespace-only GTIN is kept as
        /// it is.
        /// </summary>
        public async Task UpdateItem(EsirItem item)
        {
            item.Gtin = item.Gtin == string.Empty ? null : item.Gtin;

            if (!ModelValidator.IsValid(item, out string errorMessages))
            {
                throw new EsirValidationException(errorMessages);
            }

            // ItemExists returns true when no item is found. This branch therefore runs when the
            // id does exist in the store; otherwise the exception is thrown.
            if (!(await ItemExists(item.Id)))
            {
                await _PersistanceService.UpdateItem(item);
            }
            else
            {
                throw new Exception($"Item with id: {item.Id} doesnt exists");
            }
        }

        /// <summary>
        /// Returns true exactly when GetItemById finds no item for id, and UpdateItem reads it with
        /// that meaning.
        /// </summary>
        private async Task<bool> ItemExists(int id)
        {
            var item = await _PersistanceService.GetItemById(id);

            return item == null;
        }

        public async Task UpdateTaxRateGroups(IEnumerable<EsirTaxRateGroup> model)
        {
            await _PersistanceService.UpdateTaxRateGroups(model);
        }

        public async Task<string> VerifyPin(string pin)
        {
            return await _SdcApiCalls.VerifyPin(pin);
        }

        /// <summary>
        /// Validates every item and collects all messages instead of stopping at the first, then
        /// throws one EsirValidationException listing them after the loop. A stored match is looked
        /// up by ExternalId when present, and by Code when there is no ExternalId or that lookup
        /// finds nothing. Valid items without a match are added; matched ones are left unchanged.
        /// Valid items before and after an invalid one are still saved.
        /// </summary>
        public async Task ImportItems(IEnumerable<EsirItem> items)
        {
            var errorMessage = new List<string>();
            foreach (var item in items)
            {
                if (!ModelValidator.IsValid(item, out string errorMessages))
                {
                    errorMessage.Add(errorMessages);
                }

                EsirItem? existing = null;
                if (!string.IsNullOrEmpty(item.ExternalId))
                {
                    existing = await _PersistanceService.GetItemByExternalId(item.ExternalId);
                }
                existing ??= await _PersistanceService.GetItemByCode(item.Code);

                if (string.IsNullOrWhiteSpace(errorMessages))
                {
                    await AddItem(existing?.Id, item);
                }
                errorMessages = null;
            }

            if (errorMessage.Any())
            {
                throw new EsirValidationException(errorMessage);
            }
        }

        /// <summary>
        /// Adds the item only when no existing id was found. With an id it does nothing, so imports
        /// never overwrite stored items.
        /// </summary>
        private async Task AddItem(int? id, EsirItem item)
        {
            if (!id.HasValue)
            {
                await _PersistanceService.AddItem(item);
            }
        }

        public async Task DeleteItems(IEnumerable<string> itemCodes)
        {
            await _PersistanceService.DeleteItems(itemCodes);
        }

        public async Task<List<EsirItemGrid>> GetAllItems()
        {
            return await _PersistanceService.GetAllItems();
        }

        public async Task<EsirItem?> GetItemById(int id)
        {
            return await _PersistanceService.GetItemById(id);
        }

        /// <summary>
        /// Logs the exception and converts it to an error response. Details hold the message plus
        /// the inner exception's message on a new line. SdcApiCallErrorException is the exception:
        /// its details are its Data entries as "key: value". Codes are 01 for parse errors, 02 for
        /// unsupported SDC errors (with the HTTP status), 03 for other SDC errors, 05 for licencing
        /// and 04 for everything else. Type patterns are tested top down, so the first matching
        /// case decides.
        /// </summary>
        public EsirErrorResponse CreateErrorResponse(Exception exception)
        {
            _Logger.LogError(exception, "Exception response processing");
            var details = exception.Message;
            if (exception.InnerException != null)
            {
                details = details + Environment.NewLine + exception.InnerException.Message;
            }

            var response = new EsirErrorResponse();

            switch (exception)
            {
                case ParserException e:
                    response.Message = "Parsing file data error";
                    response.Details = new[] { details };
                    response.Code = "01";
                    break;
                case SdcApiCallInvalidErrorException e:
                    response.Message = $"Sdc server unsupported error! Http status code: {e.HttpStatusCode}";
                    response.Details = new[] { details };
                    response.Code = "02";
                    break;
                case SdcApiCallErrorException e:
                    response.Message = "Sdc error";
                    response.Details = e.Data.Cast<DictionaryEntry>().Select(x => $"{x.Key}: {x.Value}").ToArray();
                    response.Code = "03";
                    break;
                case EsirLicencingException e:
                    response.Message = "ESIR licencing error";
                    response.Details = new[] { details };
                    response.Code = "05";
                    break;
                default:
                    response.Message = "Internal Server Exception";
                    response.Details = new[] { details };
                    response.Code = "04";
                    break;
            }

            return response;
        }

        public async Task<IEnumerable<EsirTaxRateGroup>> GetTaxRateConfiguration()
        {
            return await _PersistanceService.GetTaxRateConfiguration();
        }

        /// <summary>
        /// Parses the whole uploaded chunk as one semicolon-separated CSV with a header row, read
        /// as UTF-8, and maps columns through EsirItemMap. HeaderValidated is null, so missing
        /// header columns are not reported as errors. Any parse failure is rethrown as
        /// EsirException with the original as inner exception, and nothing is imported. Otherwise
        /// the records go through ImportItems.
        /// </summary>
        public async Task ImportItemsCsv(FileChunk fileChunk)
        {
            List<EsirItem> imported = null;
            using (var ms = new MemoryStream(fileChunk.Data))
            using (StreamReader reader = new StreamReader(ms, new UTF8Encoding(true)))
            {
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = true,
                    Delimiter = ";",
                    HeaderValidated = null,
                    Encoding = Encoding.UTF8
                };
                try
                {
                    using (var csv = new CsvReader(reader, config))
                    {
                        csv.Context.RegisterClassMap<EsirItemMap>();
                        imported = csv.GetRecords<EsirItem>().ToList();
                    }
                }
                catch (Exception e)
                {
                    throw new EsirException(e.Message, e);
                }
            }

            await ImportItems(imported);
        }

        /// <summary>
        /// Validation happens before the null check, so the null check guards only the persistence
        /// call.
        /// </summary>
        public async Task AddPaymentType(EsirPaymentType type)
        {
            if (!ModelValidator.IsValid(type, out string message))
            {
                throw new EsirValidationException(message);
            }

            if (type != null) { await _PersistanceService.AddPaymentType(type); }
        }

        public async Task<List<EsirInvoiceView>> SearchInvoices(EsirInvoiceFilters filters)
        {
            return await _PersistanceService.SearchInvoices(filters);
        }

        public async Task UpdatePaymentType(EsirPaymentType paymentType)
        {
            await _PersistanceService.UpdatePaymentType(paymentType);
        }

        public async Task<List<EsirPaymentType>> GetAllPaymentTypes()
        {
            return await _PersistanceService.GetAllPaymentTypes();
        }

        /// <summary>
        /// The store returns one row per item and label, so rows are grouped by item Id and merged.
        /// Item fields come from the first row of each group; labels are collected as a list and
        /// also joined with ';'. Example: two rows for Id 5 with labels A and B give Labels [A, B]
        /// and Label "A;B". String concatenation treats the null starting value as empty.
        /// </summary>
        public async Task<List<EsirItemGrid>> GetInvoiceItems(int InvoiceId)
        {
            List<IGrouping<int, EsirItemGrid>> groupedItems = (await _PersistanceService.GetInvoiceItems(InvoiceId)).GroupBy(x => x.Id).ToList();
            List<EsirItemGrid> esirItemsGrid = new();
            foreach (var items in groupedItems)
            {
                List<string> labels = new();
                string lab = null;
                foreach (var item in items)
                {
                    labels.Add(item.Label);
                    lab = lab + item.Label + ";";
                }
                esirItemsGrid.Add(new EsirItemGrid()
                {
                    Gtin = items.FirstOrDefault().Gtin,
                    MeasurementUnit = items.FirstOrDefault().MeasurementUnit,
                    Name = items.FirstOrDefault().Name,
                    Quantity = items.FirstOrDefault().Quantity,
                    TotalAmount = items.FirstOrDefault().TotalAmount,
                    UnitPrice = items.FirstOrDefault().UnitPrice,
                    Code = items.FirstOrDefault().Code,
                    Labels = labels,
                    Label = lab.TrimEnd(';')
                });
            }
            return esirItemsGrid;
        }

        public async Task<List<IssuePaymentTypesGrid>> GetPaymentTypesById(int InvoiceId)
        {
            return await _PersistanceService.GetInvoicePaymentTypes(InvoiceId);
        }

        public async Task<List<IssueTaxRatesGrid>> GetTaxRatesById(int InvoiceId)
        {
            return await _PersistanceService.GetInvoiceTaxRates(InvoiceId);
        }

        public async Task DeletePaymentType(int id)
        {
            await _PersistanceService.DeletePaymentType(id);
        }

        /// <summary>
        /// The repository call is synchronous; its result is wrapped in a completed task.
        /// </summary>
        public Task<IEnumerable<CertificateInfo>> GetCertificates()
        {
            return Task.FromResult(_CertificateRepo.GetCertificates());
        }

        /// <summary>
        /// PosPrinter asks the printing service and Standard asks the local printer. Any other
        /// PrinterType gets an empty list.
        /// </summary>
        public async Task<IEnumerable<PrinterInfo>> GetPrinters(PrinterType printerType)
        {
            var printers = new List<PrinterInfo>();
            switch (printerType)
            {
                case PrinterType.PosPrinter:
                    printers.AddRange(await _PrintingService.GetPrinters());
                    break;
                case PrinterType.Standard:
                    printers.AddRange(_Printer.GetPrinters());
                    break;
            };
            return printers;
        }

        public async Task<List<MeasurementUnitDTO>> GetMeasurementUnits()
        {
            return await _PersistanceService.GetMeasurmentUnits();
        }

        /// <summary>
        /// Renders a stored invoice on the configured printer. For Standard, a PDF is generated
        /// from the presenter data and printed locally. For any other type, a text document is
        /// built, with AutoCashDrawerKickOut passed to the builder, and sent to the printing
        /// service. The trimmed printer name, possibly null or empty, is passed on as it is;
        /// "Default" appears only in the log line.
        /// </summary>
        public async Task PrintDocument(int invoiceId)
        {
            _Logger.LogInformation("Invoice print start");
            var invoice = await _PersistanceService.GetEsirInvoice(invoiceId);

            var esirSettings = _EsirSettingsService.GetSettings();
            
            var presenter = new EsirInvoicePresenter(invoice, esirSettings.AppendCodeToEsirItemName);
            var white = esirSettings?.PrinterName?.Trim();
            var printerName = string.IsNullOrEmpty(white) ? "Default" : white;
            _Logger.LogDebug($"Printing invoice {invoice.InvoiceNumber} on printer {esirSettings.PrinterType} ({printerName})");
            if (esirSettings.PrinterType == PrinterType.Standard)
            {
                var pdf = _ReportGenerator.GeneratePdfInvoice(presenter.Data);
                _Printer?.PrintPdf(pdf, white);
            }
            else
            {
                var document = ReportPrinter.CreateTextDocumentFromInvoice(presenter.Data, esirSettings.AutoCashDrawerKickOut);
                var printDocument = new PrintDocument
                {
                    Document = document,
                    PrinterName = white
                };

                await _PrintingService.PrintDocument(printDocument);
            }
            _Logger.LogInformation("Invoice print end");
        }

        public async Task PrintingServiceAttention()
        {
            await _PrintingService.PrintingServiceAttention();
        }

        /// <summary>
        /// Only EsirInvalidLicenceException becomes false; any other exception from the licencing
        /// service propagates.
        /// </summary>
        public async Task<bool> VerifyLicence(string licenceKey)
        {
            try
            {
                await _EsirLicencingService.VerifyLicenceAsync(licenceKey);
                return true;
            }
            catch (EsirInvalidLicenceException)
            {
                return false;
            }
        }

        /// <summary>
        /// A set drops duplicate labels and gives the validator quick membership checks.
        /// </summary>
        private async Task<HashSet<string>> GetCurrentTaxRatesLabels()
        {
            var labels = await _PersistanceService.GetCurrentTaxRatesLabels();

            return new HashSet<string>(labels);
        }

        /// <summary>
        /// Prints the daily report for date, overwriting the report's DateFrom with date before
        /// rendering. It uses the same split as PrintDocument: a PDF for Standard, otherwise a text
        /// document to the printing service, with the trimmed printer name passed on as it is.
        /// </summary>
        public async Task PrintDailyReport(DateTime date)
        {
            _Logger.LogInformation("Daily report print started");
            var report = await _ReportService.GetDailyReport(date);
            var esirSettings = _EsirSettingsService.GetSettings();
            var printerName = esirSettings?.PrinterName?.Trim();
            report.DateFrom = date;
            if (esirSettings.PrinterType == PrinterType.Standard)
            {
                var presenter = new EsirPrintPresenter(report);
                var pdfReport = _ReportGenerator.GeneratePdfPrintReport(presenter.Data);
                _Printer?.PrintPdf(pdfReport, printerName);
            }
            else
            {
                var document = ReportPrinter.CreateDetailedReport(report);
                var printDocument = new PrintDocument
                {
                    Document = document,
                    PrinterName = printerName
                };

                await _PrintingService.PrintDocument(printDocument);
            }
            _Logger.LogInformation("Daily report print end");
        }

        /// <summary>
        /// DateFrom must have a value, or .Value throws InvalidOperationException. DateTo is copied
        /// as given, null included.
        /// </summary>
        public async Task PrintPeriodicalReport(PeriodicDate periodicDate)
        {
            _Logger.LogInformation("Periodic report print started");
            var periodicReport = await _ReportService.GetPeriodicalReport(periodicDate);
            var esirSettings = _EsirSettingsService.GetSettings();
            var printerName = esirSettings?.PrinterName?.Trim();
            periodicReport.DateFrom = periodicDate.DateFrom.Value;
            periodicReport.DateTo = periodicDate.DateTo;
            if (esirSettings.PrinterType == PrinterType.Standard)
            {
                var presenter = new EsirPrintPresenter(periodicReport);
                var pdfReport = _ReportGenerator.GeneratePdfPrintReport(presenter.Data);
                _Printer?.PrintPdf(pdfReport, printerName);
            }
            else
            {
                var document = ReportPrinter.CreateDetailedReport(periodicReport);
                var printDocument = new PrintDocument
                {
                    Document = document,
                    PrinterName = printerName
                };

                await _PrintingService.PrintDocument(printDocument);
            }
            _Logger.LogInformation("Periodic report print end");
        }

        /// <summary>
        /// Works like the periodic report, and also copies the cashier name into the report before
        /// rendering. DateFrom must be set.
        /// </summary>
        public async Task PrintCashierReport(CashierReportParameters cashierFilter)
        {
            _Logger.LogInformation("Cashier report print started");
            var report = await _ReportService.GetCashierReport(cashierFilter);
            var esirSettings = _EsirSettingsService.GetSettings();
            var printerName = esirSettings?.PrinterName?.Trim();
            report.DateFrom = cashierFilter.DateFrom.Value;
            report.DateTo = cashierFilter.DateTo;
            report.Cashier = cashierFilter.CashierName;
            if (esirSettings.PrinterType == PrinterType.Standard)
            {
                var presenter = new EsirPrintPresenter(report);
                var pdfReport = _ReportGenerator.GeneratePdfPrintReport(presenter.Data);
                _Printer?.PrintPdf(pdfReport, printerName);
            }
            else
            {
                var document = ReportPrinter.CreateDetailedReport(report);
                var printDocument = new PrintDocument
                {
                    Document = document,
                    PrinterName = printerName
                };

                await _PrintingService.PrintDocument(printDocument);
            }
            _Logger.LogInformation("Cashier report print end");
        }

        /// <summary>
        /// When RemoveUnusedItems is set, every stored item is deleted before the import, so
        /// afterwards the catalogue holds only this batch's valid items. ImportItems reports
        /// invalid ones after the valid ones have been added.
        /// </summary>
        public async Task ImportAndRemoveItems(ExternalEsirItems externalEsirItems)
        {
            if(externalEsirItems.RemoveUnusedItems)
            {
                await DeleteAllItems();
            }

            await ImportItems(externalEsirItems.EsirItems);
        }

        /// <summary>
        /// Returns null when the invoice does not exist. Change is payments minus items, plus the
        /// advance when an advance amount is present and the invoice itself is not an Advance
        /// invoice. Example: advance 300, payments 800 and items 1000 on a normal invoice give 300
        /// + 800 − 1000 = 100. On an Advance invoice the same figures give −200.
        /// </summary>
        public async Task<EsirInvoicePreview?> GetEsirInvoicePreview(int invoiceId)
        {
            var invoice = await _PersistanceService.GetEsirInvoice(invoiceId);
            if (invoice is null)
            {
                return null;
            }

            var invoicePreview = Mapper.MapToEsirInvoicePreview(invoice);

            var totalItemsAmount = invoicePreview.GridItems.Sum(item => EsirUtils.RoundToDecimals(item.TotalAmount, 2));
            var totalPaymentsAmount = invoicePreview.PaymentMethods.Sum(payment => EsirUtils.RoundToDecimals(payment.Amount, 2));
            if (invoicePreview.AdvancedPaymentAmount.HasValue
                && invoicePreview.InvoiceType != InvoiceType.Advance)
            {
                invoicePreview.TotalReturnAmount = invoicePreview.AdvancedPaymentAmount.GetValueOrDefault() + totalPaymentsAmount - totalItemsAmount;
            }
            else
            {
                invoicePreview.TotalReturnAmount = totalPaymentsAmount - totalItemsAmount;
            }

            // A QR code is produced only when the stored invoice has a verification URL.
            if(invoice.VerificationUrl is not null)
            {
                invoicePreview.VerificationQRCode = _QrCodeGenerator.CreateQRCode(invoice.VerificationUrl);
            }

            // The remaining amount is total minus advance, floored at zero. Total 1000 with
            // advance 300 gives 700; with advance 1200 it gives 0.
            if (invoicePreview.AdvancedPaymentAmount.HasValue)
            {
                var remainingAmount = invoicePreview.TotalAmount - invoicePreview.AdvancedPaymentAmount.Value;
                invoicePreview.RemainingAmount = remainingAmount > 0 ? remainingAmount : 0;
            }

            return invoicePreview;
        }

        public async Task DeleteAllItems()
        {
            await _PersistanceService.DeleteAllItems();
        }

        public async Task AddMeasurmentUnit(MeasurementUnitDTO measurementUnit)
        {
            await _PersistanceService.AddMeasurmentUnit(new MeasurementUnit { Code = measurementUnit.Code, Description = measurementUnit.Description });
        }

        public async Task DeleteMeasurmentUnit(int id)
        {
            await _PersistanceService.DeleteMeasurmentUnit(id);
        }

        public async Task<MeasurementUnitDTO> GetMeasurementUnit(int measurementUnitId)
        {
            return await _PersistanceService.GetMeasurmentUnit(measurementUnitId);
        }

        public async Task UpdateMeasurmentUnit(MeasurementUnitDTO measurementUnit)
        {
            await _PersistanceService.UpdateMeasurmentUnit(measurementUnit);
        }

        /// <summary>
        /// Sums item quantities over the period per name, unit price and code, counting Sale rows
        /// as positive and every other transaction type as negative. Example: 3 sold and 1 refunded
        /// at 100 give quantity 2 and total 200. Lines with the same name but a different price
        /// stay separate. Items are sorted by name, and Total is the sum of the line totals.
        /// </summary>
        public async Task<PeriodicItemsReportModel> GetPeriodicItemsReport(PeriodicDate date)
        {
            var periodicitemsReport = new PeriodicItemsReportModel();
            periodicitemsReport.Items = new List<ReportItem>();

            var items = (await _PersistanceService.GetPeriodicItemsReport(date))
                .GroupBy(x => new
                {
                    x.Name,
                    x.UnitPrice,
                    x.Code
                })
                .Select(item => new
                {
                    item.Key.Name,
                    Quantity = item.Sum(x => x.TransactionType == TransactionType.Sale ? x.Quantity : -x.Quantity),
                    item.Key.Code,
                    item.Key.UnitPrice
                }).ToList();
               
            foreach (var item in items)
            {
                periodicitemsReport.Items.Add(new ReportItem()
                {
                    Code = item.Code,
                    Quantity = item.Quantity,
                    Name = item.Name,
                    UnitPrice = item.UnitPrice,
                    TotalAmount = item.UnitPrice * item.Quantity
                });
            }

            periodicitemsReport.Items = periodicitemsReport.Items.OrderBy(item => item.Name).ToList();
            periodicitemsReport.Total = periodicitemsReport.Items.Sum(item => item.TotalAmount);

            return periodicitemsReport;
        }

        /// <summary>
        /// Works only for POS printers, where it builds a kick-out document and sends it to the
        /// printing service. For any other printer type it logs and throws EsirException naming
        /// that type.
        /// </summary>
        public async Task CashDrawerKickOut()
        {
            var esirSettings = _EsirSettingsService.GetSettings();
            if(esirSettings.PrinterType == PrinterType.PosPrinter)
            {
                _Logger.LogInformation("Cash Drawer Kick-Out");
                var white = esirSettings?.PrinterName?.Trim();
                var document = ReportPrinter.CashDrawerKickOut();
                var printDocument = new PrintDocument
                {
                    Document = document,
                    PrinterName = white
                };

                await _PrintingService.PrintDocument(printDocument);
            }
            else
            {
                _Logger.LogInformation($"Cash Drawer Kick-Out failed, PrinterType: {esirSettings.PrinterType}");
                throw new EsirException($"Cash Drawer Kick-Out failed, PrinterType: {esirSettings.PrinterType}");
            }
        }

        /// <summary>
        /// Copies payments one to one into stored payment entities, keeping the caller's amounts.
        /// </summary>
        private EsirInvoicePayments[] GetEsirPayments(SignInvoicePayment[] payments)
        {
            var esirPayments = new List<EsirInvoicePayments>();
            foreach (var item in payments)
            {
                esirPayments.Add(new EsirInvoicePayments()
                {
                    PaymentType = item.PaymentType,
                    Amount = item.Amount
                });
            }
            return esirPayments.ToArray();
        }
        /// <summary>
        /// Deep-copies the stored tax configuration into API models, level by level (group,
        /// category, rate), and orders groups newest ValidFrom first. It returns null, not an empty
        /// array, when nothing is stored. Each TaxCategories array and each TaxRates array must be
        /// non-null.
        /// </summary>
        public async Task<TaxRateGroup[]?> GetTaxRates()
        {
            var esirTaxRates = (await _PersistanceService.GetTaxRateConfiguration()).ToArray();

            TaxRateGroup[]? taxRateGroups = null;
            if (esirTaxRates.Any())
            {
                taxRateGroups = new TaxRateGroup[esirTaxRates.Length];
                for (var i = 0; i < esirTaxRates.Length; i++)
                {
                    taxRateGroups[i] = new TaxRateGroup
                    {
                        GroupId = esirTaxRates[i].GroupId,
                        ValidFrom = esirTaxRates[i].ValidFrom,
                        TaxCategories = new TaxCategory[esirTaxRates[i].TaxCategories.Length],
                    };
                    for (var j = 0; j < esirTaxRates[i].TaxCategories.Length; j++)
                    {
                        taxRateGroups[i].TaxCategories[j] = new TaxCategory
                        {
                            CategoryId = esirTaxRates[i].TaxCategories[j].CategoryId,
                            CategoryType = esirTaxRates[i].TaxCategories[j].Type,
                            Name = esirTaxRates[i].TaxCategories[j].Name,
                            OrderId = esirTaxRates[i].TaxCategories[j].OrderId,
                            TaxRates = new TaxRate[esirTaxRates[i].TaxCategories[j].TaxRates.Length],
                        };
                        for (var k = 0; k < esirTaxRates[i].TaxCategories[j].TaxRates.Length; k++)
                        {
                            taxRateGroups[i].TaxCategories[j].TaxRates[k] = new TaxRate
                            {
                                Label = esirTaxRates[i].TaxCategories[j].TaxRates[k].Label,
                                Rate = esirTaxRates[i].TaxCategories[j].TaxRates[k].Rate,
                            };
                        }
                    }
                }

                taxRateGroups = taxRateGroups.OrderByDescending(x => x.ValidFrom).ToArray();
            }

            return taxRateGroups;
        }

        /// <summary>
        /// Reads all rates and the current rates from the SDC. If the SDC gives no current group,
        /// the newest of all groups takes that role. Groups are stored only when there is at least
        /// one and the current group has at least one category; a null current group makes the
        /// lifted comparison false, so nothing is saved. The groups are returned whether or not
        /// they were saved.
        /// </summary>
        public async Task<TaxRateGroup[]?> GetAndSaveTaxRates()
        {
            var taxRateGroups = await GetSdcAllTaxRates() ?? [];
            var sdcCurrentTaxRates = await GetSdcCurrentTaxRates();
            
            if (sdcCurrentTaxRates is null)
            {
                taxRateGroups = taxRateGroups.OrderByDescending(x => x.ValidFrom);
                sdcCurrentTaxRates = taxRateGroups.FirstOrDefault();
            }

            if (taxRateGroups.Any() && sdcCurrentTaxRates?.TaxCategories.Length > 0)
            {
                await UpdateTaxRateGroups(Mapper.Map(taxRateGroups.ToArray()));
            }

            // Newest ValidFrom first, as GetTaxRates returns them: the callers take the first group as the current one.
            return taxRateGroups.OrderByDescending(x => x.ValidFrom).ToArray();
        }

        /// <summary>
        /// Follows the chain of referent document numbers starting at referentDocNumber. Each
        /// invoice found adds its payments and items, and then its own referent number is followed,
        /// until an invoice is missing or has no referent. Items are merged by name and unit into
        /// one line each, with quantity 1 and a unit price equal to the summed line totals;
        /// payments are summed per type. Example: two linked invoices with item X totalling 500 and
        /// 300 give one X line priced 800, and Total 800.
        /// </summary>
        public async Task<AdvanceInvoiceInfoDTO> GetAdvanceInvoiceInfoByRefDocNumber(string referentDocNumber)
        {
            List<EsirInvoicePayments> esirPayments = new();
            List<EsirInvoiceItem> esirInvoiceItems = new();

            do
            {
                var esirInvoice = await _PersistanceService.GetEsirInvoiceByInvoiceNumber(referentDocNumber);
                if (esirInvoice is null)
                    break;

                esirPayments.AddRange(esirInvoice.Payment);
                esirInvoiceItems.AddRange(esirInvoice.Items);

                referentDocNumber = esirInvoice.ReferentDocumentNumber;

            } while (!string.IsNullOrEmpty(referentDocNumber));

            var esirItems = esirInvoiceItems.GroupBy(i => new { i.Name, i.MeasurementUnit }).Select(x =>
            {
                // The merged line takes its code and labels from the first item in the group, so
                // items that differ only in code are merged together.
                var item = x.FirstOrDefault();
                return new EsirInvoiceItem()
                {
                    Code = item.Code,
                    MeasurementUnit = x.Key.MeasurementUnit,
                    UnitPrice = x.Sum(p => p.TotalAmount),
                    Name = x.Key.Name,
                    Quantity = 1,
                    Labels = item.Labels
                };
            })
            .ToArray();

            var payments = esirPayments.GroupBy(p => new { p.PaymentType }).Select(x =>
            {
                return new EsirInvoicePayments()
                {
                    PaymentType = x.Key.PaymentType,
                    Amount = x.Sum(p => p.Amount)
                };
            })
            .ToArray();

            return new AdvanceInvoiceInfoDTO
            {
                Payments = Mapper.Map(payments),
                Items = Mapper.Map(esirItems),
                Total = esirItems.Sum(x => x.UnitPrice)
            };
        }

        /// <summary>
        /// Returns null when no invoice has that number. SdcDateTime is parsed with the current
        /// culture, and a null value becomes DateTime.MinValue.
        /// </summary>
        public async Task<LastAdvanceInvoice?> GetLastAdvanceInvoice(string invoiceNumber)
        {
            var esirInvoice = await _PersistanceService.GetEsirInvoiceByInvoiceNumber(invoiceNumber);

            return esirInvoice == null ? null : new LastAdvanceInvoice()
            {
                InvoiceNumber = esirInvoice.InvoiceNumber,
                Date = Convert.ToDateTime(esirInvoice.SdcDateTime),
            };
        }

        public Task<decimal> GetVoucherRemainingAmount(string invoiceNumber)
        {
            return _PersistanceService.GetVoucherRemainingAmount(invoiceNumber);
        }

        /// <summary>
        /// Returns the print model for one invoice without printing, built the same way as in
        /// PrintDocument.
        /// </summary>
        public async Task<EsirInvoicePrint> GetEsirInvoice(int invoiceId)
        {
            var invoice = await _PersistanceService.GetEsirInvoice(invoiceId);
            var settings = _EsirSettingsService.GetSettings();
            var presenter = new EsirInvoicePresenter(invoice, settings.AppendCodeToEsirItemName);
            return presenter.Data;
        }

        /// <summary>
        /// BuyerID keeps only the part after the first ':', so "10:123" becomes "123". A value
        /// without ':' is kept whole, because IndexOf gives −1 and the slice starts at 0. A null
        /// value stays null.
        /// </summary>
        public async Task<List<EsirSaleOverview>> GetEsirSaleOverview(EsirSaleOverviewRequest saleOverviewRequest)
        {
            var overview = await _PersistanceService.GetEsirSaleOverview(saleOverviewRequest);

            foreach (var item in overview)
            {
                item.BuyerID = item.BuyerID?[(item.BuyerID.IndexOf(":") + 1)..];
            }

            return overview;
        }

        /// <summary>
        /// Builds on GetEsirSaleOverview, so the exported BuyerID values have already been
        /// stripped.
        /// </summary>
        public async Task<byte[]> ExportSaleOverviewToExcel(EsirSaleOverviewRequest saleOverviewRequest)
        {
            var saleOverview = await GetEsirSaleOverview(saleOverviewRequest);

            return ExcelUtils.CreateExcel(saleOverview);
        }
    }
}
