/*
 * Shows a MudBlazor dialog for creating or editing a measurement unit, built by hand in a render
 * tree, and saves it through the injected API client. OnInitializedAsync sets up the DTO and
 * fetches the existing unit when MesurmentUnitId is set. Until that DTO exists, BuildRenderTree
 * renders only the wrapper div. The form binds Code and Description into the DTO, and its validity
 * flag drives success, which disables the CustomDialog's add action while the form is invalid. Add
 * creates or updates depending on MesurmentUnitId, while close cancels; load and save errors
 * appear as error snackbars.
 */
using System;
using System.Threading.Tasks;
using Esir.Api;
using Esir.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace Esir.Client.Pages
{
    public class MeasurementUnitDialog : ComponentBase
    {
        /// <summary>
        /// Null until OnInitializedAsync assigns it. The text fields write straight into this
        /// object, so the object sent on save is the edited one.
        /// </summary>
        private MeasurementUnitDTO _MeasurementUnitDTO;
        /// <summary>
        /// Kept in step with the form's IsValid through IsValidChanged. It starts false, so the add
        /// action stays disabled until both required fields hold text.
        /// </summary>
        private bool success;
        /// <summary>
        /// Filled by the reference capture on the MudForm during rendering.
        /// </summary>
        MudForm form;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialog-content");
            // Keeps the title and form from rendering before the DTO exists, since the field
            // bindings below read its properties.
            if (_MeasurementUnitDTO != null)
            {
                builder.OpenComponent<MudText>(2);
                builder.AddAttribute(3, "Typo", Typo.h6);
                builder.AddAttribute(4, "Class", "ml-2 ");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(title =>
                {
                    // A null MesurmentUnitId means a new unit, so it selects the first heading;
                    // any value selects the edit heading.
                    title.AddContent(6, MesurmentUnitId == null ? "Nova merna jedinica" : "Izmena merne jedinice");
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudDivider>(7);
                builder.AddAttribute(8, "DividerType", DividerType.FullWidth);
                builder.AddAttribute(9, "Class", "my-2");
                builder.CloseComponent();

                builder.OpenComponent<CustomDialog>(10);
                builder.AddAttribute(11, "OnAddEvent", EventCallback.Factory.Create(this, new Action(AddOrUpdateMeasurementUnit)));
                builder.AddAttribute(12, "Id", MesurmentUnitId);
                builder.AddAttribute(13, "OnCloseEvent", EventCallback.Factory.Create(this, new Action(Close)));
                // Inverted because the dialog takes a disabled flag while the form reports
                // validity.
                builder.AddAttribute(14, "IsDiabled", !success);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(dialog =>
                {
                    dialog.OpenComponent<MudForm>(16);
                    dialog.AddAttribute(17, "IsValid", success);
                    // Created with this as receiver, so each validity change re-renders the
                    // component and the add action's disabled state updates.
                    dialog.AddAttribute(18, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                    dialog.AddAttribute(19, "ChildContent", (RenderFragment)(fields =>
                    {
                        fields.OpenElement(20, "div");
                        fields.AddAttribute(21, "style", "display: flex; flex-direction: column; justify-content: space-evenly; row-gap: 15px; ");

                        fields.OpenComponent<MudTextField<string>>(22);
                        fields.AddAttribute(23, "Variant", Variant.Outlined);
                        fields.AddAttribute(24, "Margin", Margin.Dense);
                        fields.AddAttribute(25, "Style", "width:300px;");
                        // Immediate pushes the value on every keystroke instead of on blur, so
                        // validity and the add action follow the typing.
                        fields.AddAttribute(26, "Immediate", true);
                        fields.AddAttribute(27, "Label", "Kod");
                        fields.AddAttribute(28, "RequiredError", "Kod je neophodan");
                        fields.AddAttribute(29, "Required", true);
                        fields.AddAttribute(30, "Value", _MeasurementUnitDTO.Code);
                        fields.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _MeasurementUnitDTO.Code = value));
                        fields.CloseComponent();

                        fields.OpenComponent<MudTextField<string>>(32);
                        fields.AddAttribute(33, "Variant", Variant.Outlined);
                        fields.AddAttribute(34, "Margin", Margin.Dense);
                        fields.AddAttribute(35, "Style", "width:300px;");
                        fields.AddAttribute(36, "Immediate", true);
                        fields.AddAttribute(37, "Label", "Ime");
                        fields.AddAttribute(38, "RequiredError", "Ime je neophodno");
                        fields.AddAttribute(39, "Required", true);
                        fields.AddAttribute(40, "Value", _MeasurementUnitDTO.Description);
                        fields.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _MeasurementUnitDTO.Description = value));
                        fields.CloseComponent();

                        fields.CloseElement();
                    }));
                    // Blazor requires a reference capture to come after the component's attributes
                    // and before CloseComponent.
                    dialog.AddComponentReferenceCapture(42, reference => form = (MudForm)reference);
                    dialog.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        [Parameter]
        public int? Id { get; set; }

        [Parameter]
        public int? MesurmentUnitId { get; set; }

        /// <summary>
        /// Cascaded by the MudBlazor dialog host. Close and save both call it, so the component has
        /// to be opened as a dialog.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        private void Close()
        {
            MudDialog.Close(DialogResult.Cancel());
        }

        protected override async Task OnInitializedAsync()
        {
            Console.WriteLine(MesurmentUnitId);
            try
            {
                // The empty DTO is assigned before the await. The first render can then show the
                // form, and a failed fetch still leaves an object to edit, keyed to the unit being
                // edited.
                _MeasurementUnitDTO = new MeasurementUnitDTO { Id = MesurmentUnitId ?? 0 };

                if (MesurmentUnitId != null)
                {
                    // Replaces the placeholder with the server copy. If this throws, the
                    // placeholder stays and the form still renders empty.
                    _MeasurementUnitDTO = await apiCalls.GetMeasurementUnit(MesurmentUnitId);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }

        }

        async void AddOrUpdateMeasurementUnit()
        {
            try
            {
                // The branch depends on the parameter, not on the DTO's Id, so a fetched unit is
                // always updated rather than created.
                if (MesurmentUnitId == null)
                {
                    await apiCalls.CreatetMeasurementUnit(_MeasurementUnitDTO);
                }
                else
                {
                    await apiCalls.UpdateMeasurementUnit(_MeasurementUnitDTO);
                }

                // Reached only when the API call did not throw. Ok(true), versus Cancel in Close,
                // lets the caller tell a save from a dismissal.
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with the user's edits intact, so they can
                // retry.
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IJSRuntime jsruntime { get; set; }
        [Inject] private IEsirApiCalls apiCalls { get; set; }
    }
}
