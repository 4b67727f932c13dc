/*
 * Dialog for choosing a date of issue, with an optional time of day. On open, any given
 * DateTimeOfIssue is split into separate date and time values for the pickers. Submit joins them
 * back into one DateTime and closes the dialog with it. Close cancels the dialog without a result.
 */
using System;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Esir.Api;
using Esir.Client.Components;

namespace Esir.Client.Pages
{
    public partial class AddDateTimeOfIssue
    {

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        [Parameter]
        public DateTime? DateTimeOfIssue { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        private TimeSpan? _Time;
        private DateTime? _Date;

        void Submit()
        {
            // With no date chosen, Submit does nothing and the dialog stays open.
            if (_Date is not null)
            {
                // Starts from midnight of the chosen day, dropping any time part the date value
                // may carry.
                DateTimeOfIssue = _Date.Value.Date;
                if (_Time.HasValue)
                {
                    // Adds the time to midnight, e.g. 14:30 gives that day at 14:30; without a
                    // time the result stays at midnight.
                    DateTimeOfIssue = DateTimeOfIssue.Value.Add(_Time.Value);
                }
                MudDialog.Close(DialogResult.Ok(DateTimeOfIssue));
            }
        }

        void Close()
        {
            MudDialog.Cancel();
        }

        protected override void OnInitialized()
        {
            DecodeDateTime(DateTimeOfIssue);
        }
        private void DecodeDateTime(DateTime? referentDocumentDateTime)
        {
            // DateTime.MinValue counts as "no value", so both pickers stay unset, just as for
            // null.
            if (referentDocumentDateTime.HasValue && referentDocumentDateTime.Value != DateTime.MinValue)
            {
                _Time = referentDocumentDateTime.Value.TimeOfDay;
                _Date = referentDocumentDateTime.Value.Date;
            }
        }
    }
}
