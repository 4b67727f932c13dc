/*
 * Lets the user type in or pick the invoice that a new invoice refers to, inside a MudBlazor
 * dialog, and returns it as InvoiceReferenceData. OnParametersSet fills the fields from RefData.
 * InvoicesLookup opens a nested Invoices dialog through PickInvoiceDialog and copies the chosen
 * invoice into the same fields, fetching tax rates when an advance is applied. Submit requires a
 * date and a time, packs the fields into a new InvoiceReferenceData and closes the dialog with it,
 * while Close cancels it.
 */
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Client.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Esir.Client.Pages
{
    public partial class AddReference
    {

        [Inject] private IEsirApiCalls ApiCalls { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Parameter] public TransactionType TransactionType { get; set; }
        [Parameter] public InvoiceType InvoiceType { get; set; }
        [Parameter] public InvoiceReferenceData RefData { get; set; }

        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }


        /// <summary>
        /// Number of the referenced invoice, typed in or built from a picked one, and sent back as
        /// InvoiceNumber.
        /// </summary>
        private string _ReferentDocumentNumber;
        private decimal? _AdvancedPaymentAmount;
        private decimal? _AdvancedPaymentTaxAmount;
        private TimeSpan? _PfrTime;
        private DateTime? _PfrDate;
        private int? _RefInvoiceId;
        private bool _UsingAdvance;
        private bool _UsingVoucher { get; set; }
        /// <summary>
        /// Total of the picked invoice, sent back as VoucherAmount; it stays zero until an invoice
        /// is picked.
        /// </summary>
        private decimal _TotalAmount;

        /// <summary>
        /// Reference that the picked invoice itself carried, sent back as ReferentDocumentNumber;
        /// it keeps its earlier value when the picked invoice has none.
        /// </summary>
        private string _RefDocNumber;
        /// <summary>
        /// Both stay at their enum defaults until an invoice is picked, and Submit sends them as
        /// they are.
        /// </summary>
        private TransactionType _SelectedTransactionType;
        private InvoiceType _SelectedInvoiceType;
        /// <summary>
        /// Runs each time the parameters are set, so it overwrites values edited in the form with
        /// those in RefData, which must not be null. The invoice id, types and voucher flag are not
        /// filled here.
        /// </summary>
        protected override void OnParametersSet()
        {
            DecodeDateTime(RefData.DocumentDateTime);
            _ReferentDocumentNumber = RefData.InvoiceNumber;
            _AdvancedPaymentAmount = RefData.AdvancedPaymentAmount;
            _AdvancedPaymentTaxAmount = RefData.AdvancedPaymentTaxAmount;
        }



        MudForm form = new();
        private bool success;
        private IEnumerable<string> ValidateRefDocNumber(string ReferentDocumentNumber)
        {
            if (string.IsNullOrWhiteSpace(ReferentDocumentNumber))
            {
                yield return "Polje je obavezno!";
                yield break;
            }
            // Accepts eight letters or digits, a dash, eight more, a dash, any one character and
            // up to six digits; for example ABCD1234-EFGH5678-42 passes, with the 4 matched by the
            // dot and the 2 by the digits.
            if (!Regex.IsMatch(ReferentDocumentNumber, "^[a-zA-Z0-9]{8}-[a-zA-Z0-9]{8}-.\\d{0,6}$"))
            {
                yield return "Referentni broj mora biti u odgovarajućoj formi. xxxxxxxx-xxxxxxxx-x(xxxxx).";
            }
        }

        /// <summary>
        /// Sums TaxAmount over the tax rates of the given invoice: a null id or a null list gives
        /// null, and an empty list gives 0.
        /// </summary>
        private async Task<decimal?> CalculateTax(int? refInvoiceid)
        {
            if (refInvoiceid == null) return null;
            var idTaxRates = await ApiCalls.GetTaxRatesById(refInvoiceid.Value);
            return idTaxRates?.Sum(x => x.TaxAmount);
        }

        private async Task InvoicesLookup()
        {
            _UsingVoucher = false;
            var isRefund = false;
            if (TransactionType == TransactionType.Refund)
            {
                isRefund = true;
            }

            DialogOptions dialogOptions = new()
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.Center,
                NoHeader = true,
                FullWidth = true
            };
            List<int?> invoiceTypeParams = new List<int?>();

            // A normal sale may refer to an advance or a normal invoice; any other combination
            // lists only invoices of the current type.
            if (InvoiceType == InvoiceType.Normal && TransactionType == TransactionType.Sale)
            {
                invoiceTypeParams.Add((int)InvoiceType.Advance);
                invoiceTypeParams.Add((int)InvoiceType.Normal);

            }
            else
            {
                invoiceTypeParams.Add((int)InvoiceType);
            }

            var option = await PickInvoiceDialog(isRefund, invoiceTypeParams);
            if (!option.Canceled)
            {

                // The data of a pick that was not cancelled is cast to EsirInvoiceView, so the
                // cast throws if it is anything else.
                var referentInvoice = (EsirInvoiceView)option.Data;
                DecodeDateTime(Convert.ToDateTime(referentInvoice.SdcDateTime));
                _RefInvoiceId = referentInvoice.Id;
                _ReferentDocumentNumber = GetReferentDocumentNumber(referentInvoice);
                _TotalAmount = referentInvoice.TotalAmount;
                _AdvancedPaymentAmount = referentInvoice.AdvancedPaymentAmount == null ? null : referentInvoice.AdvancedPaymentAmount.Value;
                _AdvancedPaymentTaxAmount = referentInvoice.AdvancedPaymentTaxAmount == null ? null : referentInvoice.AdvancedPaymentTaxAmount.Value;
                if (!string.IsNullOrEmpty(referentInvoice.ReferentDocumentNumber))
                {
                    _RefDocNumber = referentInvoice.ReferentDocumentNumber;
                }
                // The ! only silences nullable warnings; .Value still throws if the picked invoice
                // has no transaction or invoice type.
                _SelectedTransactionType = referentInvoice.TransactionType!.Value;
                _SelectedInvoiceType = referentInvoice.InvoiceType!.Value;
                // A refunded advance used in a sale: the whole total of that invoice becomes the
                // advance amount, and its tax is summed from GetTaxRatesById instead of being
                // taken from the invoice.
                if (referentInvoice.InvoiceType == InvoiceType.Advance && TransactionType == TransactionType.Sale && _SelectedTransactionType == TransactionType.Refund)
                {
                    _UsingAdvance = true;
                    _AdvancedPaymentAmount = referentInvoice.TotalAmount;
                    _AdvancedPaymentTaxAmount = await CalculateTax(_RefInvoiceId);
                }
                _UsingVoucher = referentInvoice.IsVoucher;
                // The picked values reach the fields at the next render. The form is validated
                // after it, so that a valid pick counts as filled in.
                StateHasChanged();
                await Task.Yield();
                await form.Validate();
            }
        }

        private string GetReferentDocumentNumber(EsirInvoiceView invoice)
        {
            return $"{invoice.RequestedBy}-{invoice.SignedBy}-{invoice.TotalCounter}";
        }


        private async Task<DialogResult> PickInvoiceDialog(bool isRefund, List<int?> invoiceTypeParams)
        {
            DialogOptions dialogOptions = new()
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.Center,
                NoHeader = true,
                FullWidth = true
            };
            DialogParameters parameters = new();
            // These names must match parameters of the Invoices component, since Blazor rejects a
            // parameter the component does not declare.
            parameters.Add("Refund", isRefund);
            parameters.Add("InvoiceTypeParam", invoiceTypeParams);
            parameters.Add("Lookup", true);
            parameters.Add("InvoiceType", InvoiceType);
            parameters.Add("TransactionType", TransactionType);


            var dialog = DialogService.Show<Invoices>("Pick invoice", parameters, dialogOptions);
            return await dialog.Result;
        }
        private bool ValidateForm()
        {
            // Only the date and time are checked here; the reference number is checked by the
            // form's own validation.
            return _PfrDate != null && _PfrTime != null;
        }
        private void Submit()
        {
            if (!ValidateForm())
            {
                Snackbar.Add("Morate uneti Sdc vreme", Severity.Warning);
                return;

            }
            DateTime? dt = null;
            if (_PfrDate != null)
            {
                // The picked date at midnight plus the time of day: a date with a time of 14:30
                // gives that day at 14:30.
                dt = _PfrDate.Value.Date + _PfrTime.Value;
            }
            InvoiceReferenceData referenceData = new()
            {
                AdvancedPaymentAmount = _AdvancedPaymentAmount,
                AdvancedPaymentTaxAmount = _AdvancedPaymentTaxAmount,
                InvoiceNumber = _ReferentDocumentNumber,
                DocumentDateTime = dt,
                RefInvoiceId = _RefInvoiceId,
                TransactionType = _SelectedTransactionType,
                InvoiceType = _SelectedInvoiceType,
                ReferentDocumentNumber = _RefDocNumber,
                UsingVoucher = _UsingVoucher,
                VoucherAmount = _TotalAmount

            };
            // Ok hands the new reference data to the code awaiting this dialog's result, whereas
            // Close cancels it with no data.
            MudDialog.Close(DialogResult.Ok(referenceData));
        }
        private void Close() => MudDialog.Cancel();
        private void ReferentNumberChanged(string e)
        {
            _ReferentDocumentNumber = e;
        }
        /// <summary>
        /// Splits a timestamp into the date and time picker fields; null leaves both fields as they
        /// were.
        /// </summary>
        private void DecodeDateTime(DateTime? referentDocumentDateTime)
        {
            if (referentDocumentDateTime != null)
            {
                _PfrTime = referentDocumentDateTime.Value.TimeOfDay;
                _PfrDate = referentDocumentDateTime.Value.Date;
            }
        }

    }
}
