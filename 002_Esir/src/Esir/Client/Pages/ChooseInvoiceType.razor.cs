/*
 * Lets the user pick an invoice kind in a MudBlazor dialog and hands that choice back to whoever
 * opened it. Each click handler pairs one of four invoice types (Normal, ProForma, Training,
 * Advance) with Sale or Refund, giving eight choices. It closes the dialog with an Ok result
 * carrying that pair and a display label.
 */
using Esir.Api;
using Esir.Api.Sdc;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Esir.Client.Pages
{
    public partial class ChooseInvoiceType
    {
        /// <summary>
        /// The enclosing MudBlazor dialog supplies this as a cascading value; every handler calls
        /// Close on it, so it must be set.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Each handler builds a new ChoosenInvoiceType; for example, the refund button below
        /// yields Normal with Refund labelled "Promet refundacija".
        /// </summary>
        void PrometOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Promet", InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Sale }));
        void PrometRefOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Promet refundacija", InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Refund }));
        void PredracunOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Predračun", InvoiceType = InvoiceType.ProForma, TransactionType = TransactionType.Sale }));
        void PredracunRefOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Predračun refundacija", InvoiceType = InvoiceType.ProForma, TransactionType = TransactionType.Refund }));
        void ObukaOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Obuka", InvoiceType = InvoiceType.Training, TransactionType = TransactionType.Sale }));
        void ObukaRefOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Obuka refundacija", InvoiceType = InvoiceType.Training, TransactionType = TransactionType.Refund }));
        void AvansOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Avans", InvoiceType = InvoiceType.Advance, TransactionType = TransactionType.Sale }));
        void AvansRefOnClick() => MudDialog.Close(DialogResult.Ok(new ChoosenInvoiceType { ButtonText = "Avans refundacija", InvoiceType = InvoiceType.Advance, TransactionType = TransactionType.Refund }));
    }
}
