/*
 * Blazor page that requires an authorized user and builds its markup in code: a heading, an add
 * button, then either a spinner or a table of measurement units with edit and delete buttons on
 * each row. OnInitializedAsync loads the list through Refresh, and the list field doubles as the
 * loading flag. Each row action opens a MudBlazor dialog, waits for it to close, reloads the whole
 * list from the API and asks for a re-render. The add, edit and delete handlers all report
 * exceptions through the snackbar; in Delete that covers only the delete call and the reload.
 */
using Esir.Api;
using Esir.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/measurmentUnit")]
    public class MeasurementUnits : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IAuthenticationService AuthService { get; set; }

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private IEsirApiCalls ApiCalls { get; set; }

        /// <summary>
        /// Null until the first Refresh finishes; BuildRenderTree reads null as "still loading" and
        /// shows the spinner instead of the table.
        /// </summary>
        private List<MeasurementUnitDTO> _MeasurementUnits;

        /// <summary>
        /// The selected row, fed back to the table as SelectedItem and updated by
        /// SelectedItemChanged, so the selection survives re-renders.
        /// </summary>
        private MeasurementUnitDTO _MeasurementUnit;

        /// <summary>
        /// The sequence numbers are fixed per call site; Blazor's diff matches frames by them, so
        /// each must stay unique and constant rather than computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "Class", "mt-2");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(4, "Merne jedinice")));
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "display:flex; justify-content: space-between");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex flex-wrap");
            builder.OpenComponent<MudButton>(9);
            builder.AddAttribute(10, "StartIcon", Icons.Material.Filled.Add);
            builder.AddAttribute(11, "Class", "mr-2 mt-2 mb-2");
            builder.AddAttribute(12, "Variant", Variant.Filled);
            builder.AddAttribute(13, "Color", Color.Primary);
            // The EventCallback targets this component, so Blazor re-renders it once the handler
            // returns.
            builder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(AddMeasuermenUnit)));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(button => button.AddContent(16, "Dodaj")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The return comes after the heading and add button, so both are shown while the data
            // loads.
            if (_MeasurementUnits == null)
            {
                builder.AddMarkupContent(17, "<div class=\"spinner\"></div>");
                return;
            }

            builder.OpenComponent<MudTable<MeasurementUnitDTO>>(18);
            builder.AddAttribute(19, "Items", _MeasurementUnits);
            builder.AddAttribute(20, "Hover", true);
            builder.AddAttribute(21, "Dense", true);
            builder.AddAttribute(22, "Breakpoint", Breakpoint.Sm);
            builder.AddAttribute(23, "SelectedItem", _MeasurementUnit);
            // Hand-written two-way binding: the table reports a new selection and the field stores
            // it for the next render.
            builder.AddAttribute(24, "SelectedItemChanged", EventCallback.Factory.Create<MeasurementUnitDTO>(this, value => _MeasurementUnit = value));
            builder.AddAttribute(25, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(26);
                header.AddAttribute(27, "ChildContent", (RenderFragment)(cell => cell.AddContent(28, "Kod")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(29);
                header.AddAttribute(30, "ChildContent", (RenderFragment)(cell => cell.AddContent(31, "Ime")));
                header.CloseComponent();
                // This header cell is left empty because the third column holds the edit and
                // delete buttons.
                header.OpenComponent<MudTh>(32);
                header.CloseComponent();
            }));
            // The row template runs once per item, and context is that row's DTO.
            builder.AddAttribute(33, "RowTemplate", (RenderFragment<MeasurementUnitDTO>)(context => row =>
            {
                row.OpenComponent<MudTd>(34);
                row.AddAttribute(35, "DataLabel", "Kod");
                row.AddAttribute(36, "ChildContent", (RenderFragment)(cell => cell.AddContent(37, context.Code)));
                row.CloseComponent();
                row.OpenComponent<MudTd>(38);
                row.AddAttribute(39, "DataLabel", "Ime");
                row.AddAttribute(40, "ChildContent", (RenderFragment)(cell => cell.AddContent(41, context.Description)));
                row.CloseComponent();
                row.OpenComponent<MudTd>(42);
                row.AddAttribute(43, "DataLabel", "");
                row.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(45);
                    // Each lambda captures its own row's context, so the button acts on that row's
                    // Id.
                    cell.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context.Id)));
                    cell.AddAttribute(47, "Color", Color.Primary);
                    cell.AddAttribute(48, "Icon", Icons.Material.Filled.EditNote);
                    cell.AddAttribute(49, "Size", Size.Small);
                    cell.CloseComponent();
                    cell.OpenComponent<MudIconButton>(50);
                    cell.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                    cell.AddAttribute(52, "Color", Color.Secondary);
                    cell.AddAttribute(53, "Icon", Icons.Material.Filled.Delete);
                    cell.AddAttribute(54, "Size", Size.Small);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first render happens before this await completes, which is what makes the spinner
        /// visible.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {

            await Refresh();
        }

        private async void Edit(int id)
        {
            try
            {
                // The key passed in DialogParameters must match the dialog's parameter name
                // exactly, or the id is not delivered.
                var options = new DialogOptions { CloseOnEscapeKey = true, Position = DialogPosition.Center, MaxWidth = MaxWidth.ExtraLarge, NoHeader = true};
                var parameters = new DialogParameters();
                parameters.Add("MesurmentUnitId", id);
                // The dialog result is awaited but not inspected, so the list reloads even if the
                // dialog was cancelled.
                await DialogService.Show<MeasurementUnitDialog>("", parameters, options).Result;
                await Refresh();
                // The handler returns to Blazor at its first await, and the automatic re-render
                // happens then. The updated list therefore needs this explicit call.
                StateHasChanged();
            }
            catch(Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }

        private async void AddMeasuermenUnit()
        {
            try
            {
                var options = new DialogOptions { CloseOnEscapeKey = true, Position = DialogPosition.Center, MaxWidth = MaxWidth.ExtraLarge, NoHeader = true };
                // Opened without the id parameter that Edit passes.
                var result = await DialogService.Show<MeasurementUnitDialog>("", options).Result;
                // The list reloads and a success message shows only when the dialog was confirmed.
                if (!result.Canceled)
                {
                    await Refresh();
                    Snackbar.Add("Merna jedinica je uspešno dodata", Severity.Info);
                    // InvokeAsync makes sure the re-render runs on the renderer's synchronization
                    // context after the awaits.
                    await InvokeAsync(StateHasChanged);
                
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }


        /// <summary>
        /// Replaces the list reference but does not render; each caller triggers its own re-render
        /// afterwards.
        /// </summary>
        private async Task Refresh()
        {
            _MeasurementUnits = await ApiCalls.GetMeasurementUnits();
        }

        private async void Delete(int id)
        {
           

                Console.WriteLine(id);
                var parameters = new DialogParameters();
                parameters.Add("ContentText", "Da li ste sigurni da zelite da obrišete mernu jedinicu?");
                parameters.Add("ButtonText", "Obriši");
                parameters.Add("Color", Color.Error);
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };

                // Confirmation dialog; the text, button label and color are passed as parameters.
                // Closing it by its close button returns a cancelled result.
                var result = await DialogService.Show<DialogComponent>("Brisanje merne jedinice", parameters, options).Result;

                if (result.Canceled)
                    return;



                // Only the API delete and the reload are guarded here. On an exception the old
                // list stays displayed and the message appears as an error.
                try
                {
                    await ApiCalls.DeleteMeasurmentUnit(id);
                    await Refresh();
                    await InvokeAsync(StateHasChanged);

                    Snackbar.Add("Merna jedinica uspešno obrisana", Severity.Info);
                }
                catch (Exception ex)
                {
                    Snackbar.Add(ex.Message, Severity.Error);
                }
        }

    }
}
