/*
 * Drives the page for issuing fiscal invoices. The user picks an invoice and transaction kind,
 * then optionally a reference, buyer, issue time and texts before and after. The item lookup child
 * component feeds the grid and total back through GetItems and GetTotal. CreateInvoice runs
 * validation, the SDC status check and the PIN check in that order. Sales then go through the
 * payment and confirmation dialogs into one IssueInvoice call, while refunds go through
 * RefundInvoice, which issues the refund and then a Copy that references it. Every path shares
 * _GridItems, _Total, _PaymentMethods and the reference state, and Reset clears all of them after
 * a successful issue.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Client.Components;
using Esir.Client.Helpers;
using Esir.Client.Models;
using Esir.Client.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Globalization;

namespace Esir.Client.Pages
{
    [Authorize]
    [Route("/")]
    [Route("/issueInvoice")]
    public partial class IssueInvoice
    {
        [Parameter]
        public bool ViewOnly { get; set; }
        /// <summary>
        /// The Attention flag read by CheckSdcStatus decides whether an invoice may be issued at
        /// all.
        /// </summary>
        [Inject]
        private ISdcStatusService SdcStatusService { get; set; }

        /// <summary>
        /// AppUser's OperatorCode becomes the Cashier of every request, and a null AppUser gives a
        /// null cashier.
        /// </summary>
        [Inject]
        private IAuthenticationService AuthService { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        /// <summary>
        /// Every backend call on this page goes through this service: settings, tax rates, status,
        /// referenced invoices and the issue itself.
        /// </summary>
        [Inject]
        private IEsirApiCalls ApiCalls { get; set; }

        InvoiceTypeEnumWrapper _InvoiceTypeWrap { get; set; }
        private int _PaymentType { get; set; }
        private int _InvoiceTypeRefund { get; set; }
        private int _TransactionTypeRefund { get; set; }
        /// <summary>
        /// HeaderReset clears this list.
        /// </summary>
        private List<EsirPaymentType> _AvailablePaymentTypes { get; set; } = new();
        /// <summary>
        /// SelectInvoiceKind replaces this with the chosen kind's text, and HeaderReset restores
        /// the default.
        /// </summary>
        private string _ButtonText { get; set; } = "Promet";
        /// <summary>
        /// The grid lines come either from the lookup component through GetItems or from a
        /// referenced invoice on refund. Mapper.Map turns them into the request's Items.
        /// </summary>
        private List<EsirItemGrid> _GridItems { get; set; } = new();
        //Tax rates needed for voucher validation
        private List<TaxRate> _TaxRates = new();
        /// <summary>
        /// BuyerTypeId and BuyerCostTypeId decide whether the formatted buyer id and cost center id
        /// are put on a request.
        /// </summary>
        private BuyerInfoData _BuyerInfoModel = new();
        /// <summary>
        /// Holds the AddReference dialog's result. CreateIssueInvoiceRequest copies its date,
        /// number and advance amounts into every request, and its AdvancedPaymentAmount is
        /// subtracted from totals.
        /// </summary>
        private InvoiceReferenceData _ReferentInvoiceNumber = new();
        /// <summary>
        /// Mirrors the chosen kinds and reference fields. RefundInvoice reads
        /// ReferentDocumentNumber to require a reference and TotalAmount to detect a changed refund
        /// total.
        /// </summary>
        private EsirInvoiceView _Invoice { get; set; } = new();

        /// <summary>
        /// This list instance is passed to the payment dialog, and whatever it holds afterwards
        /// becomes the request's Payment array.
        /// </summary>
        private List<SignInvoicePayment> _PaymentMethods { get; set; } = new();

        /// <summary>
        /// Amount payable, kept by GetTotal, SetTotalAmount and the refund loaders. It can go
        /// negative when an advance exceeds the items, which CreateInvoice rejects for sales.
        /// </summary>
        private decimal _Total { get; set; }

        /// <summary>
        /// An explicit issue time; while null, requests carry a null DateAndTimeOfIssue.
        /// </summary>
        private DateTime? _DateTimeOfIssue { get; set; }
        private decimal _TotalPaymnents { get; set; }
        /// <summary>
        /// Shared by most dialogs on the page: centered, large, no header, closable with Escape.
        /// </summary>
        private DialogOptions _DialogOptions = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            Position = DialogPosition.Center,
            MaxWidth = MaxWidth.Large,
            NoHeader = true
        };
        /// <summary>
        /// Display label built in AddReference from the referenced invoice's type and transaction
        /// texts, with a voucher suffix.
        /// </summary>
        private string _InvoiceTransType { get; set; }

        /// <summary>
        /// Set from the reference when it is a voucher; BeforeCreateInvoiceValidated blocks totals
        /// above it.
        /// </summary>
        public decimal VoucherAmount { get; set; }
        /// <summary>
        /// True when either the text after or the text before is non-empty.
        /// </summary>
        private bool CanClearTextAfterTextBefore => !string.IsNullOrEmpty(_TextAfterBefore.TextAfter)
                    || !string.IsNullOrEmpty(_TextAfterBefore.TextBefore);
        /// <summary>
        /// The reference stays locked for pro forma and training sales, and also once a reference
        /// number has been entered.
        /// </summary>
        private bool ReferenceInvoiceDisabled
        {
            get
            {
                if ((_InvoiceType == InvoiceType.ProForma && _TransactionType == TransactionType.Sale))
                    return true;
                if ((_InvoiceType == InvoiceType.Training && _TransactionType == TransactionType.Sale))
                    return true;
                return !string.IsNullOrEmpty(_ReferentInvoiceNumber.InvoiceNumber);
            }
        }
        /// <summary>
        /// True once a reference has supplied an advance amount; RefundInvoice uses it to choose
        /// when the payment dialog must open.
        /// </summary>
        private bool UsingAdvance
        {
            get
            {
                return _Invoice.AdvancedPaymentAmount.HasValue;
            }
        }

        /// <summary>
        /// Set by SelectInvoiceKind and restored to Normal and Sale by HeaderReset. Requests read
        /// these fields, not the copies on _Invoice.
        /// </summary>
        InvoiceType _InvoiceType;
        TransactionType _TransactionType;
        /// <summary>
        /// Turned on for an advance sale and off by HeaderReset.
        /// </summary>
        private bool _ChangeTime;

        /// <summary>
        /// Comes from settings. It is passed to the text dialog and decides whether the
        /// last-advance line is joined with the template text.
        /// </summary>
        private bool _UseTemplate;
        private bool _UsingVoucher;
        /// <summary>
        /// The template texts from settings. Reset restores _TextAfterBefore from them, or to null
        /// when no template is used.
        /// </summary>
        private TextAfterBefore _TextAfterBeforeTemplate;
        /// <summary>
        /// Recreated on every OnParametersSetAsync. Its texts are split on line breaks into the
        /// request's TextAfter and TextBefore lines.
        /// </summary>
        private TextAfterBefore _TextAfterBefore;
        /// <summary>
        /// Id of the referenced invoice. It survives AddReference calls that return no id and is
        /// cleared only by ClearReferentInvoiceData.
        /// </summary>
        private int? _RefInvoiceId = null;

        /// <summary>
        /// True only while ChoosePaymentDialog is running CreateInvoice.
        /// </summary>
        private bool IsVisibleChoosePaymentButton = false;
        /// <summary>
        /// Filled by SetLastAdvanceInvoice when a normal sale references an advance;
        /// SetTextAfterInvoice reads its number and date.
        /// </summary>
        private LastAdvanceInvoice _LastAdvanceInvoice;

        /// <summary>
        /// True when either buyer identifier type has been chosen.
        /// </summary>
        private bool BuyerInfoHasData => !string.IsNullOrEmpty(_BuyerInfoModel.BuyerTypeId) || !string.IsNullOrEmpty(_BuyerInfoModel.BuyerCostTypeId);
        /// <summary>
        /// Reference to the child lookup component; HeaderReset calls its Reset and CalculateTotal.
        /// </summary>
        ItemLookupComponent itemLookupComponent { get; set; }
        /// <summary>
        /// Replacing the model rather than clearing its fields means the buyer dialog next receives
        /// a fresh instance.
        /// </summary>
        private void ClearBuyerId()
        {
            _BuyerInfoModel = new BuyerInfoData();
        }
        /// <summary>
        /// Empty strings, unlike null, still split into a one-element array holding an empty
        /// string, so the request carries that instead of null.
        /// </summary>
        private void ClearTextAfterBefore()
        {
            _TextAfterBefore.TextAfter = "";
            _TextAfterBefore.TextBefore = "";
        }
        /// <summary>
        /// The grid, voucher mode, total and the referenced receipt's id came from the reference,
        /// so they are cleared with it.
        /// </summary>
        private void ClearReferentInvoiceData()
        {
            _ReferentInvoiceNumber = new InvoiceReferenceData();
            _RefInvoiceId = null;
            _GridItems.Clear();
            _Invoice.AdvancedPaymentAmount = null;
            _Invoice.AdvancedPaymentTaxAmount = null;
            _Invoice.ReferentDocumentDateTime = null;
            _Invoice.ReferentDocumentNumber = null;
            _UsingVoucher = false;
            _Total = 0;
        }
        /// <summary>
        /// Without a value, the request is sent with a null issue time.
        /// </summary>
        private void ClearDateTimeOfIssue()
        {
            _DateTimeOfIssue = null;
        }
        /// <summary>
        /// Builds the request from the current page state. The payments are copied into an array at
        /// this moment, so the payment dialog must already be closed.
        /// </summary>
        private IssueInvoiceRequest CreateIssueInvoiceRequest()
        {
            var request = new IssueInvoiceRequest
            {
                Cashier = AuthService.AppUser?.OperatorCode,
                InvoiceType = _InvoiceType,
                TransactionType = _TransactionType,
                Payment = _PaymentMethods.ToArray(),
                Items = Mapper.Map(_GridItems),
                DateAndTimeOfIssue = _DateTimeOfIssue,
            };
            if (request.InvoiceType == InvoiceType.Advance)
            {
                if (_DateTimeOfIssue != null)
                {
                    if(DateTime.Now.Day != _DateTimeOfIssue.Value.Day)
                    {
                        request.DateAndTimeOfIssue = _DateTimeOfIssue;
                    }
                }
            }
            // The formatted buyer id is sent only when a buyer type was chosen.
            if (!string.IsNullOrEmpty(_BuyerInfoModel?.BuyerTypeId))
            {
                request.BuyerId = _BuyerInfoModel.BuyerIdFormat;
            }
            // A cost center id is accepted only on a normal sale.
            if (!string.IsNullOrEmpty(_BuyerInfoModel?.BuyerCostTypeId) && request.InvoiceType == InvoiceType.Normal && request.TransactionType == TransactionType.Sale)
            {
                request.BuyerCostCenterId = _BuyerInfoModel.BuyerCostIdFormat;
            }
            // The reference fields are copied on every request, sale or refund.
            request.ReferentDocumentDT = _ReferentInvoiceNumber.DocumentDateTime;
            request.ReferentDocumentNumber = _ReferentInvoiceNumber.InvoiceNumber;
            request.AdvancedPaymentAmount = _ReferentInvoiceNumber.AdvancedPaymentAmount;
            request.AdvancedPaymentTaxAmount = _ReferentInvoiceNumber.AdvancedPaymentTaxAmount;

            // "\r\n" is listed first so a Windows line break splits once instead of leaving an
            // empty line. For example, "a\r\nb" gives ["a","b"], and null text gives a null array.
            request.TextAfter = _TextAfterBefore?.TextAfter?.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            request.TextBefore = _TextAfterBefore?.TextBefore?.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            return request;
        }

        /// <summary>
        /// Builds a Copy invoice of the response just issued, with the same transaction type,
        /// payments, items and texts.
        /// </summary>
        private IssueInvoiceRequest CreateIssueInvoiceCopyRequest(IssueInvoiceResponse response)
        {
            var request = new IssueInvoiceRequest
            {
                Cashier = AuthService.AppUser?.OperatorCode,
                InvoiceType = InvoiceType.Copy,
                TransactionType = _TransactionType,
                Payment = _PaymentMethods.ToArray(),
                Items = Mapper.Map(_GridItems)
            };
            // The buyer id is carried over just as in CreateIssueInvoiceRequest.
            if (!string.IsNullOrEmpty(_BuyerInfoModel?.BuyerTypeId))
            {
                request.BuyerId = _BuyerInfoModel.BuyerIdFormat;
            }
            if (!string.IsNullOrEmpty(_BuyerInfoModel?.BuyerCostTypeId) && request.InvoiceType == InvoiceType.Normal && request.TransactionType == TransactionType.Sale)
            {
                request.BuyerCostCenterId = _BuyerInfoModel.BuyerCostIdFormat;
            }
            // InvoiceType is set to Copy above, so the response's number and SDC time are always
            // used as the reference.
            if (request.TransactionType == TransactionType.Refund || request.InvoiceType == InvoiceType.Copy)
            {
                // A failed conversion throws into RefundInvoice's catch, after the refund itself
                // has already been issued.
                request.ReferentDocumentDT = Convert.ToDateTime(response.SdcDateTime);
                request.ReferentDocumentNumber = response.InvoiceNumber;
            }

            request.TextAfter = _TextAfterBefore?.TextAfter?.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            request.TextBefore = _TextAfterBefore?.TextBefore?.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            return request;
        }

        /// <summary>
        /// Exceptions from the API propagate to CreateInvoice's catch.
        /// </summary>
        private async Task<IssueInvoiceResponse> TryIssueInvoice(IssueInvoiceRequest request) => await ApiCalls.IssueInvoice(request);

        /// <summary>
        /// Get items from lokup component
        /// </summary>
        public void GetItems(List<EsirItemGrid> Items)
        {
            // Stores the list instance it receives, not a copy.
            _GridItems = Items;
        }
        /// <summary>
        /// Get total from lookup component
        /// </summary>
        public void GetTotal(decimal total)
        {
            // The advance is subtracted only once SelectInvoiceKind or AddReference has copied a
            // Normal kind into _Invoice, because HeaderReset sets it to null. For example, items
            // worth 1200 with a 1000 advance give _Total 200.
            if (_Invoice.InvoiceType == InvoiceType.Normal)
            {
                if (_ReferentInvoiceNumber.AdvancedPaymentAmount.HasValue)
                {
                    _Total = total - _ReferentInvoiceNumber.AdvancedPaymentAmount.Value;
                    return;
                }
            }
            _Total= total;
        }
        /// <summary>
        /// Choose payment
        /// </summary>
        private async Task ChoosePaymentDialog()
        {
            // The flag is cleared after the call even when it throws, because the catch swallows
            // the exception into a snackbar.
            IsVisibleChoosePaymentButton = true;
            try
            {
                await CreateInvoice();
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
            IsVisibleChoosePaymentButton = false;
        }
        /// <summary>
        /// Runs after a successful issue or a new kind choice. HeaderReset clears the reference and
        /// kinds, then _Invoice, the buyer and the reference are replaced, and the texts return to
        /// the template values.
        /// </summary>
        private void Reset()
        {
            _PaymentMethods = new();
            _GridItems.Clear();
            HeaderReset();
            _PaymentType = 0;
            _Invoice.BuyerId = null;
            _Invoice.SdcDateTime = null;
            _Invoice = new();
            _BuyerInfoModel = new();
            _ReferentInvoiceNumber = new();
            _TextAfterBefore.TextAfter = _TextAfterBeforeTemplate?.TextAfter;
            _TextAfterBefore.TextBefore = _TextAfterBeforeTemplate?.TextBefore;
            _UsingVoucher = false;
        }
        /// <summary>
        /// Checks run in order: at least one item, the voucher-line rule, the voucher covering the
        /// total, and no voucher item while spending a voucher. The first failure shows its message
        /// and stops.
        /// </summary>
        private bool BeforeCreateInvoiceValidated()
        {
            if (!_GridItems.Any())
            {
                Snackbar.Add("Račun mora da sadrži bar jedan artikal!", Severity.Error);
                return false;
            }
            if (!ValidateInvoicesItems())
            {
                return false;
            }
            // For example, a 500 voucher against a 600 total is blocked until the items change.
            if (VoucherAmount < _Total && _UsingVoucher)
            {
                Snackbar.Add(@"Konačni račun je veći od vaučera.
            Izmenite stavke računa ili napravite refundaciju vaučera", Severity.Warning, options =>
                {
                    options.RequireInteraction = true;
                });
                return false;
            }
            // Spending a voucher on a sale cannot include buying another voucher.
            if(_TransactionType == TransactionType.Sale && _UsingVoucher)
            {
                if(_GridItems.Any(item => Client.Helpers.Utils.IsItemVoucher(item)))
                {
                    Snackbar.Add("Trošenje vaučera ne sme da ima vaučer kao artikal", Severity.Warning);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the Attention flag as it is and shows an error only when it is false.
        /// </summary>
        private bool CheckSdcStatus()
        {
            if (!SdcStatusService.Attention)
            {
                Snackbar.Add($"Lpfr nije dostupan", Severity.Error);
                return SdcStatusService.Attention;
            }
            return SdcStatusService.Attention;
        }

        /// <summary>
        /// The PIN is asked for only after the local validation and SDC checks pass, so an invalid
        /// invoice never prompts for it.
        /// </summary>
        private async Task CreateInvoice()
        {
            if (!BeforeCreateInvoiceValidated())
            {
                return;
            }
            if (!CheckSdcStatus())
            {
                return;
            }
            if (! await CheckPin())
            {
                return;
            }
            // Refunds take their own path, with their own dialogs and error handling.
            if (_TransactionType == TransactionType.Refund)
            {
                await RefundInvoice();
            }
            else
            {
                try
                {
                    // The payment dialog opens only for a positive total; a zero total skips it
                    // and falls through to the default payment.
                    if (_Total > 0)
                    {
                        var choosePaymentResult = await ShowChoosePaymentDialog();
                        if (choosePaymentResult.Canceled)
                            return;
                    }
                    // A negative total arises when an advance exceeds the items, for example a
                    // 1000 advance against 800 of items.
                    if (_Total < 0)
                    {
                        Snackbar.Add("Total ne sme biti u minusu", Severity.Info);
                        return;
                    }
                    // With no payments chosen, which is the case for a zero total, a single cash
                    // payment of 0 is added.
                    if (!_PaymentMethods.Any())
                    {
                        SetDefaultPayment();
                    }

                    var dialogResult = await ShowIssueInvoiceDialog();
                    if (dialogResult.Canceled)
                        return;

                    // The request is built after both dialogs have closed, so it carries the
                    // payments chosen in them.
                    var request = CreateIssueInvoiceRequest();

                    // Voucher spending is checked against the finished request's payments and item
                    // labels.
                    if(!ValidateIssueRequest(request, out string errorMessage))
                    {
                        Snackbar.Add(errorMessage, Severity.Error, options =>
                        {
                            options.RequireInteraction = true;
                        });
                        return;
                    }

                    // Reset runs only after a successful issue, so a failure keeps the page filled
                    // for another attempt.
                    var response = await TryIssueInvoice(request);
                    await ShowSuccessFiscalDialog(response.InvoiceSentToPrinter);
                    Reset();
                }
                catch (Exception ex)
                {
                    // The error is shown at the top center, then the position is set back to top
                    // right for later messages.
                    Snackbar.Clear();
                    Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                    Snackbar.Add(ex.Message, Severity.Error);
                    Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopRight;
                }
            }
        }

        /// <summary>
        /// A voucher line must be the only line on the invoice. Two lines with one voucher fail,
        /// while a single voucher line passes.
        /// </summary>
        private bool ValidateInvoicesItems()
        {
            var hasVochuer = false;
            foreach (var item in _GridItems)
            {
                if (Client.Helpers.Utils.IsItemVoucher(item))
                {
                    hasVochuer = true;
                }
            }
            if(_GridItems.Count > 1 & hasVochuer)
            {
                Snackbar.Add("Dozvoljen je samo jedan artikal po vaučeru", Severity.Error, options =>
                {
                    options.RequireInteraction = true;
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cash payment of 0, used when no payment dialog ran.
        /// </summary>
        private void SetDefaultPayment()
        {
            _PaymentMethods.Add(new SignInvoicePayment { Amount = 0, PaymentType = PaymentType.Cash });
        }

        /// <summary>
        /// Confirmation dialog; a cancel stops CreateInvoice before any request is built.
        /// </summary>
        private async Task<DialogResult> ShowIssueInvoiceDialog()
        {
            DialogParameters issueinvoiceDialogParm = new();
            issueinvoiceDialogParm.Add("ContentText", "Da li ste sigurni da želite da izdate račun?");
            issueinvoiceDialogParm.Add("ButtonText", "Izdaj");
            issueinvoiceDialogParm.Add("Color", Color.Primary);

            var issueinvoiceOptions = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };

            return await DialogService.Show<DialogComponent>("Izdaj račun", issueinvoiceDialogParm, issueinvoiceOptions).Result;
        }

        /// <summary>
        /// _PaymentMethods is replaced with a new list before being passed, so earlier payments,
        /// such as those loaded from a refund reference, are discarded. The dialog receives the
        /// total and both voucher flags.
        /// </summary>
        private async Task<DialogResult> ShowChoosePaymentDialog()
        {
            var isVoucherPurchase = _GridItems.Any(item => Client.Helpers.Utils.IsItemVoucher(item));
            _PaymentMethods = new();
            DialogParameters choosePaymentDialogParams = new();
            choosePaymentDialogParams.Add("Total", _Total);
            choosePaymentDialogParams.Add("PaymentMethods", _PaymentMethods);
            choosePaymentDialogParams.Add("UsingVoucher", _UsingVoucher);
            choosePaymentDialogParams.Add("IsVoucherPurchase", isVoucherPurchase);

            return await DialogService.Show<ChoosePaymentType>("Choose payment type", choosePaymentDialogParams, _DialogOptions).Result;
        }

        /// <summary>
        /// The callers do not inspect this dialog's result; Reset follows however it is closed.
        /// </summary>
        private async Task<DialogResult> ShowSuccessFiscalDialog(bool invoiceSentToPrinter)
        {
            DialogParameters succesfullyFiscalDialogParm = new();
            succesfullyFiscalDialogParm.Add("ContentText", "Uspešno fiskalizovan račun.");
            succesfullyFiscalDialogParm.Add("ButtonText", "Nov račun");
            succesfullyFiscalDialogParm.Add("Color", Color.Primary);
            succesfullyFiscalDialogParm.Add("ImgPath", $"images/Success.svg");
            succesfullyFiscalDialogParm.Add("Timer", 5);
            succesfullyFiscalDialogParm.Add("OnlySubmit", true);
            var fiscalOptions = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };

            return await DialogService.Show<DialogComponent>("Uspešno izvršena fiskalizacija", succesfullyFiscalDialogParm, fiscalOptions).Result;
        }

        /// <summary>
        /// With an advance reference, the payment dialog opens for any positive total. Otherwise it
        /// opens only when the total differs from the referenced invoice's total. For example, a
        /// 1000 referenced invoice reduced to 800 asks for payments, while an unchanged total keeps
        /// the loaded payments.
        /// </summary>
        private async Task RefundInvoice()
        {
            if (UsingAdvance)
            {
                if (_Total > 0)
                {
                    var editPaymentResult = await EditInvoicesPayments();
                    if (editPaymentResult.Canceled)
                        return;
                }
            }
            else
            {
                if (_Invoice.TotalAmount != _Total)
                {
                    var editPaymentResult = await EditInvoicesPayments();
                    if (editPaymentResult.Canceled)
                        return;
                }
            }
            // A refund must point at a referenced document number, or only an error is shown.
            if (_Invoice is not null && _Invoice.ReferentDocumentNumber != null)
            {
                var dialogResult = await ShowRefundDialog();
                if (dialogResult.Canceled)
                    return;
                try
                {
                    // The refund is issued first and its response feeds the Copy request. If the
                    // Copy fails, the refund stays issued, the error is shown and nothing is
                    // reset.
                    var response = await ApiCalls.IssueInvoice(CreateIssueInvoiceRequest());
                    IssueInvoiceRequest request = CreateIssueInvoiceCopyRequest(response);

                    await ApiCalls.IssueInvoice(request);

                    await ShowSuccessFiscalDialog(response.InvoiceSentToPrinter);
                    Reset();
                }

                catch (Exception ex)
                {
                    Snackbar.Add(ex.Message, Severity.Error);
                }
            }
            else
            {
                Snackbar.Add("Morate uneti referentni račun.", Severity.Error);
            }
        }

        private async Task<DialogResult> ShowRefundDialog()
        {
            DialogParameters RefundDialogParm = new();
            RefundDialogParm.Add("ContentText", "Da li ste sigurni da želite da refundirate račun?");
            RefundDialogParm.Add("ButtonText", "Refundiraj");
            RefundDialogParm.Add("Color", Color.Primary);

            var RefundOptions = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };

            return await DialogService.Show<DialogComponent>("Refundiraj račun", RefundDialogParm, RefundOptions).Result;
        }

        private async Task<DialogResult> EditInvoicesPayments()
        {
            return await ShowChoosePaymentDialog();
        }
        /// <summary>
        /// Loads the referenced invoice's payments as this refund's payments and sets the total to
        /// their sum. For example, 1000 of PaymentType 1 plus 500 card against a 1200 total are
        /// corrected to 700 plus 500, giving 1200.
        /// </summary>
        private async Task SetReferentInvoicePaymentData(EsirInvoicePreview esirRefInvoice)
        {
            _PaymentMethods = new();
            //In the advance as refund, sometimes payment methods does not value as invoice total amount
            if (esirRefInvoice.PaymentMethods.Sum(x => x.Amount) > esirRefInvoice.TotalAmount)
            {
                CorrectRefundPayments(esirRefInvoice.PaymentMethods, esirRefInvoice.TotalAmount);
            }
            // Without a PaymentType 1 entry, the correction changes nothing and the total stays
            // the larger sum.
            _Total = esirRefInvoice.PaymentMethods.Sum(x => x.Amount);
            // Stored so RefundInvoice can later tell whether the grid total was edited.
            _Invoice.TotalAmount = _Total;

            foreach (var item in esirRefInvoice.PaymentMethods)
            {
                _PaymentMethods.Add(new SignInvoicePayment { Amount = item.Amount, PaymentType = (PaymentType)item.PaymentType });
            }

            // Re-renders so the loaded total and payments show.
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Lowers the first payment with PaymentType 1 by the excess of the payments' sum over
        /// totalAmount, changing the list in place.
        /// </summary>
        private void CorrectRefundPayments(List<IssuePaymentTypesGrid> payments, decimal totalAmount)
        {
            decimal cashCorrectModule = 0;
            decimal totalSum = 0;
            foreach (var payment in payments)
            {
                totalSum += payment.Amount;
            }
            cashCorrectModule = totalSum - totalAmount;
            var cesh = payments.Find(p => p.PaymentType == 1);
            if (cesh != null)
            {
                cesh.Amount -= cashCorrectModule;
            }
        }
        #region Lifecycle Methods
        /// <summary>
        /// Runs on every parameter set, so the texts before and after are recreated from the
        /// settings template, and tax rates are reloaded each time.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            _TextAfterBefore = new TextAfterBefore();
            var settings = await ApiCalls.GetSettings();
            _UseTemplate = settings?.UseTemplate ?? false;
            if(settings is not null && settings.UseTemplate)
            {
                _TextAfterBeforeTemplate = new TextAfterBefore()
                {
                    TextAfter = settings.TextAfter,
                    TextBefore = settings.TextBefore,
                };
                _UseTemplate = settings.UseTemplate;
                _TextAfterBefore.TextAfter = _TextAfterBeforeTemplate.TextAfter;
                _TextAfterBefore.TextBefore = _TextAfterBeforeTemplate.TextBefore;
            }
            var taxRates = await ApiCalls.GetAndSaveTaxRates();
            // A null or empty response keeps the previous rates. Otherwise only the first entry's
            // categories are flattened into one list.
            if(taxRates != null && taxRates.Any())
                _TaxRates = taxRates.FirstOrDefault().TaxCategories.SelectMany(x => x.TaxRates).ToList();
        }
        #endregion
        #region col 12
        /// <summary>
        /// Reset runs first, so choosing a kind discards the current invoice before the new kind is
        /// applied.
        /// </summary>
        private async Task SelectInvoiceKind()
        {
            var dialogResult = await DialogService.Show<ChooseInvoiceType>("Invoice type", _DialogOptions).Result;

            if (dialogResult.Canceled || dialogResult.Data is null)
                return;

            Reset();

            // Data was checked for null above; this cast expects the dialog to return a
            // ChoosenInvoiceType.
            var result = (ChoosenInvoiceType)dialogResult.Data;

            _Invoice.InvoiceType = result.InvoiceType;
            _InvoiceType = result.InvoiceType;

            _Invoice.TransactionType = result.TransactionType;
            _TransactionType = result.TransactionType;
            _ButtonText = result.ButtonText;

            // A refund immediately asks for its reference, then for the buyer if the reference was
            // accepted and no buyer type was chosen.
            if(_TransactionType == TransactionType.Refund)
            {
                var dialogResultReference = await AddReference();
                if(!dialogResultReference.Canceled && string.IsNullOrEmpty(_BuyerInfoModel.BuyerTypeId))
                {
                    await IdentifyBuyer();
                }
            }
            // Only an advance sale turns _ChangeTime on.
            if(_InvoiceType == InvoiceType.Advance && _TransactionType == TransactionType.Sale)
            {
                _ChangeTime = true;
            }
            await InvokeAsync(StateHasChanged);
        }
        #endregion

        #region col 3
        /// <summary>
        /// The dialog is seeded with the current issue time; a confirmed result replaces it.
        /// </summary>
        private async Task AddIssueDateTime()
        {
            DialogParameters param = new();
            param.Add("DateTimeOfIssue", _DateTimeOfIssue);
            var dialogResult = await DialogService.Show<AddDateTimeOfIssue>("Date time of issue", param, _DialogOptions).Result;
            if (!dialogResult.Canceled)
            {
                _DateTimeOfIssue = (DateTime)dialogResult.Data;
                await InvokeAsync(StateHasChanged);
            }
        }
        #endregion

        #region col 3
        /// <summary>
        /// Passes the current text object and the template flag. A confirmed result replaces the
        /// object, and the result is returned to the caller.
        /// </summary>
        private async Task<DialogResult> AddTextAfterBefore()
        {
            var complDialogParam = new DialogParameters();
            complDialogParam.Add("TextAfterBefore", _TextAfterBefore);
            complDialogParam.Add("UseTemplate", _UseTemplate);
            var result = await DialogService.Show<AddTextAfterBefore>("", complDialogParam, _DialogOptions).Result;
            if (!result.Canceled)
            {
                _TextAfterBefore = (TextAfterBefore)result.Data;
            }
            return result;
        }
        #endregion

        #region col 3
        /// <summary>
        /// The dialog is seeded from _Invoice's reference fields so an existing reference can be
        /// edited. The kinds are copied into _Invoice first so that SetTotalAmount and GetTotal see
        /// them.
        /// </summary>
        private async Task<DialogResult> AddReference()
        {
            _Invoice.InvoiceType = _InvoiceType;
            _Invoice.TransactionType = _TransactionType;
            var dialogRefData = new InvoiceReferenceData
            {
                AdvancedPaymentAmount = _Invoice.AdvancedPaymentAmount,
                AdvancedPaymentTaxAmount = _Invoice.AdvancedPaymentTaxAmount,
                DocumentDateTime = _Invoice.ReferentDocumentDateTime,
                InvoiceNumber = _Invoice.ReferentDocumentNumber,
            };
            var dialogParameters = new DialogParameters();
            dialogParameters.Add("InvoiceType", _InvoiceType);
            dialogParameters.Add("TransactionType", _TransactionType);
            dialogParameters.Add("RefData", dialogRefData);

            var dialogResult = await DialogService.Show<AddReference>("Reference", dialogParameters, _DialogOptions).Result;

            if (!dialogResult.Canceled)
            {
                var refDataResult = (InvoiceReferenceData)dialogResult.Data;
                _ReferentInvoiceNumber = (InvoiceReferenceData)dialogResult.Data;
                // The wrappers turn the referenced invoice's type and transaction type into
                // display text for _InvoiceTransType.
                var typeConverter = new InvoiceTypeEnumWrapper(_ReferentInvoiceNumber.InvoiceType);
                var transConverter = new TransactionTypeEnumWrapper(_ReferentInvoiceNumber.TransactionType);

                _Invoice.AdvancedPaymentAmount = refDataResult.AdvancedPaymentAmount;
                _Invoice.AdvancedPaymentTaxAmount = refDataResult.AdvancedPaymentTaxAmount;
                _Invoice.ReferentDocumentDateTime = refDataResult.DocumentDateTime;
                _Invoice.ReferentDocumentNumber = refDataResult.InvoiceNumber;

                // The voucher flag is taken from the reference, and VoucherAmount is read only
                // when it is set.
                _UsingVoucher = refDataResult.UsingVoucher;

                _InvoiceTransType = typeConverter.InvoiceTypeText + " " + transConverter.TransactionTypeText;

                if (_UsingVoucher)
                {
                    _InvoiceTransType += "(Vaučer)";
                    VoucherAmount = refDataResult.VoucherAmount.Value;
                }

                // A reference without an id (an earlier one's id is cleared with it) loads nothing,
                // and the total is not recalculated.
                if (refDataResult.RefInvoiceId.HasValue)
                {
                    _RefInvoiceId = refDataResult.RefInvoiceId;
                }
                if (_RefInvoiceId is null)
                {
                    return dialogResult;
                }
                // A normal sale against an advance fetches the last advance invoice so a line
                // about it can be added to the text after.
                if (_TransactionType == TransactionType.Sale && _InvoiceType == InvoiceType.Normal
                    && refDataResult.InvoiceType == InvoiceType.Advance)
                {
                    await SetLastAdvanceInvoice(refDataResult.ReferentDocumentNumber);
                }
                // A refund of an advance sale loads its data from the advance lookup and returns
                // before SetTotalAmount.
                if (_TransactionType == TransactionType.Refund && refDataResult.TransactionType == TransactionType.Sale
                    && refDataResult.InvoiceType == InvoiceType.Advance)
                {
                    await SetAdvancedInvoiceData();
                    return dialogResult;
                }
                // Any other refund loads the referenced invoice's items and payments.
                if (_TransactionType == TransactionType.Refund)
                {
                    await SetReferentInvoiceData();
                }
                // Changes _Total only for a normal sale with an advance; the refund loaders above
                // have already set it.
                SetTotalAmount();
            }
            return dialogResult;
        }

        /// <summary>
        /// A null result leaves the grid, payments and total as they were.
        /// </summary>
        private async Task SetReferentInvoiceData()
        {
            var esirRefInvoice = await ApiCalls.GetEsirInvoice(_RefInvoiceId.Value);
            if (esirRefInvoice != null)
            {
                _GridItems = esirRefInvoice.GridItems;
                await SetReferentInvoicePaymentData(esirRefInvoice);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Recomputes the total from the grid lines minus the advance. For example, a 1000 advance
        /// with 2 × 700 in items gives 400. Other kinds leave _Total untouched.
        /// </summary>
        private void SetTotalAmount()
        {
            if (_Invoice.InvoiceType == InvoiceType.Normal)
            {
                if (_Invoice.TransactionType == TransactionType.Sale)
                {
                    if (_ReferentInvoiceNumber.AdvancedPaymentAmount.HasValue)
                    {
                        _Total = -_ReferentInvoiceNumber.AdvancedPaymentAmount.Value;
                        foreach (var item in _GridItems)
                        {
                            _Total += item.UnitPrice * item.Quantity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The items and total are replaced only when the advance lookup returns items, but the
        /// payments are always replaced by its payments.
        /// </summary>
        private async Task SetAdvancedInvoiceData()
        {
            var advancedInvoice = await ApiCalls.GetAdvanceInvoiceInfoByRefDocNumber(_ReferentInvoiceNumber.InvoiceNumber);
            if (advancedInvoice.Items.Any())
            {
                _GridItems.Clear();
                _GridItems = advancedInvoice.Items;
                _Invoice.TotalAmount = advancedInvoice.Total;
                _Total = advancedInvoice.Total;
            }
            _PaymentMethods = advancedInvoice.Payments;
        }

        /// <summary>
        /// When no last advance invoice is found, a warning that stays until dismissed is shown and
        /// the text after is left as it was.
        /// </summary>
        private async Task SetLastAdvanceInvoice(string invoiceNumber)
        {
            _LastAdvanceInvoice = await ApiCalls.GetLastAdvanceInvoice(invoiceNumber);
            if (_LastAdvanceInvoice is not null)
            {
                SetTextAfterInvoice();
            }
            else
            {
                Snackbar.Add("Poslednji avansni račun nije pronađen", Severity.Warning, config =>
                {
                    config.RequireInteraction = true;
                });
            }
        }

        /// <summary>
        /// The line holds the invoice number and the date as dd.MM.yyyy in the invariant culture.
        /// With a template it becomes the first line above the template's text after; without one
        /// it replaces the text after.
        /// </summary>
        private void SetTextAfterInvoice()
        {
            string lastInvoiceInfoText = string.Format("Poslednji avansni račun: " + _LastAdvanceInvoice.InvoiceNumber
                                                        + " " + _LastAdvanceInvoice.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            if (_UseTemplate)
            {
                _TextAfterBefore.TextAfter = string.Join("\n", lastInvoiceInfoText, _TextAfterBeforeTemplate.TextAfter);
            }
            else
            {
                _TextAfterBefore.TextAfter = lastInvoiceInfoText;
            }
        }

        /// <summary>
        /// The PIN dialog opens only when the status says it is required. Anything other than a
        /// true result counts as rejection. After acceptance, the method waits one second before
        /// returning true.
        /// </summary>
        private async Task<bool> CheckPin()
        {
            var status = await ApiCalls.GetStatus();
            if (status.IsPinRequired)
            {
                var dialogPin = await DialogService.Show<Pin>("Unesite pin", _DialogOptions).Result;
                if (dialogPin.Data is bool pinAccepted && pinAccepted)
                {
                    await Task.Delay(1000);
                    return true;
                }
                return false;
            }
            return true;
        }
        #endregion

        #region col 3
        /// <summary>
        /// The dialog receives the current model and whether this is a refund.
        /// </summary>
        private async Task<DialogResult> ShowBuyerInfoDialog()
        {
            var complDialogParam = new DialogParameters();
            complDialogParam.Add("BuyerInfoModel", _BuyerInfoModel);
            bool isRefund = _TransactionType == TransactionType.Refund;
            complDialogParam.Add("IsRefund", isRefund);
            return await DialogService.Show<BuyerInfo>("Buyer info", complDialogParam, _DialogOptions).Result;
        }
        /// <summary>
        /// A confirmed dialog replaces the buyer model with its result.
        /// </summary>
        private async Task IdentifyBuyer()
        {
            var result = await ShowBuyerInfoDialog();
            if (!result.Canceled)
            {
                _BuyerInfoModel = (BuyerInfoData)result.Data;                
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        /// <summary>
        /// Returns void, so callers such as Reset continue without waiting for its re-render. It
        /// clears the reference data, restores the default kinds and button text, and resets the
        /// lookup component and its total.
        /// </summary>
        private async void HeaderReset()
        {
            ClearReferentInvoiceData();
            _ChangeTime = false;
            _DateTimeOfIssue = null;
            _ButtonText = "Promet";
            _TransactionType = TransactionType.Sale;
            _InvoiceType = InvoiceType.Normal;

            _Total = 0;

            // Nulling these kinds stops GetTotal and SetTotalAmount from subtracting an advance
            // until a kind is chosen again.
            _Invoice.InvoiceType = null;
            _Invoice.TransactionType = null;
            _AvailablePaymentTypes.Clear();
            itemLookupComponent.Reset();
            itemLookupComponent.CalculateTotal();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only voucher spending is checked. Every payment must be a voucher, every item label must
        /// be the same, and that label must be among _TaxRates' zero-rate labels. For example,
        /// labels A and B fail, and a single label whose rate is not 0 fails with that label
        /// listed.
        /// </summary>
        private bool ValidateIssueRequest(IssueInvoiceRequest request, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (_UsingVoucher)
            {
                
                if (request.Payment.Any(x => x.PaymentType != PaymentType.Voucher))
                {
                    errorMessage = "Način plaćanja mora biti vaučer";
                    return false;
                }
                var zeroTaxLabels = _TaxRates.Where(x => x.Rate == 0).Select(x=>x.Label);
                var itemLabels = request.Items.SelectMany(x => x.Labels).Distinct();

                // Items without labels leave the set empty and pass both label checks.
                if(itemLabels.Count() > 1)
                {
                    errorMessage = "Realizacija vaučera zahteva da sve labele moraju biti istog tipa";
                    return false;
                }

                // With no tax rates loaded, no label counts as zero-rate, so any label fails.
                var labelsWithOutZeroTax = itemLabels.Except(zeroTaxLabels);

                if (labelsWithOutZeroTax.Any())
                {
                    errorMessage = "Realizacija vaučera sadrži labele sa poreskim stopama koeje nisu nula! (" + string.Join(",", labelsWithOutZeroTax) + ")";
                    return false;
                }
            }
            return true;
        }
    }
}
