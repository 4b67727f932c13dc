/*
 * Shows this program's status in a dialog. OnInitializedAsync loads an EsirStatus from the API
 * once and turns its licence state into display text. Later reads of the licence flag and the info
 * dialog use that stored status. Ok closes this dialog and returns true.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Esir.Client.Components;
using Esir.Api;

namespace Esir.Client.Pages
{
    public partial class About
    {
        private string _LicenceStateTxt;
        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }
        [Inject]
        private IDialogService DialogService { get; set; }
        [Inject]
        IEsirApiCalls ApiCalls { get; set; }

        EsirStatus _Status;

        /// <summary>
        /// True for both ACTIVE and EXPIRED, so an expired licence still counts as active here.
        /// Reads _Status, so it depends on OnInitializedAsync having finished.
        /// </summary>
        private bool _IsLicenceActive => EsirLicenceState.ACTIVE == _Status.LicenceState || EsirLicenceState.EXPIRED == _Status.LicenceState;

        private async Task OpenEsirInfo()
        {
            var options = new DialogOptions { CloseOnEscapeKey = true, Position = DialogPosition.Center, NoHeader = true };
            var parameters = new DialogParameters();
            // The nested ShowInfo dialog receives the software revision under the parameter name
            // "Revision".
            parameters.Add("Revision", _Status.SoftwareVersionRevision);
            var res = await DialogService.Show<ShowInfo>("", parameters, options).Result;
        }

        protected override async Task OnInitializedAsync()
        {
            _Status = await ApiCalls.GetStatus();
            // The text is worked out once at load and does not follow later changes to _Status.
            _LicenceStateTxt = new EsirLicenceStateEnumWrapper(_Status.LicenceState).EsirLicenceStateText;
            await base.OnInitializedAsync();
        }

        void Ok()
        {
            MudDialog.Close(DialogResult.Ok(true));
        }
    }
}
