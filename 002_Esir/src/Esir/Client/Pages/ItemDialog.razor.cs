/*
 * Backs a MudBlazor dialog that creates or edits an item. On init it loads the measurement units
 * and the current tax rates. When Id is set, it then fetches the item and preselects those of its
 * labels that match a current rate. Saving validates the GTIN length, copies the selected labels
 * onto the item, and calls add or update depending on whether Id is null. The dialog closes with
 * Ok(true) on success, Ok(false) after a failed save, or Cancel.
 */
using Esir.Api;
using Esir.Api.Sdc;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Esir.Client.Pages;

public partial class ItemDialog
{
    private MudForm? form;
    private bool success;
    private string label { get; set; } = "Odaberite stopu";

    private EsirItem esirItem = new();

    private HashSet<string> currentTaxRateLabels = new();
    private IEnumerable<TaxRate> currentTaxRates = new List<TaxRate>();
    private IEnumerable<string> selectedLabels = new List<string>();

    [Inject]
    private ISnackbar Snackbar { get; set; }

    [Parameter]
    public int? Id { get; set; }
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public bool IsNew { get; set; }

    List<MeasurementUnitDTO> _MeasurementUnits = new List<MeasurementUnitDTO>();

    protected override async Task OnInitializedAsync()
    {
        await GetMeasurementUnits();
        
        var currentTaxRatesResult = await apiCalls.GetCurrentTaxRates();
        // Flattens the rates of every tax category into one sequence; a null result leaves it
        // empty.
        currentTaxRates = currentTaxRatesResult?.TaxCategories.SelectMany(x => x.TaxRates) ??
                          new List<TaxRate>();
        currentTaxRateLabels = currentTaxRates.Select(x => x.Label).ToHashSet();
        await InvokeAsync(StateHasChanged);

        try
        {
            esirItem = new EsirItem();
            if (Id is not null)
            {
                esirItem = await apiCalls.GetEsirItem(Id.Value);

                if (currentTaxRateLabels.Any())
                {
                    // Keeps only the item labels that are among the current rates, e.g. item
                    // labels {A, X} with current {A, B} select just A.
                    selectedLabels = currentTaxRateLabels.Intersect(esirItem.Labels);
                }
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private void Close() => MudDialog.Close(DialogResult.Cancel());


    private string ValidateForm(object inputFiled)
    {
        // Only an empty or null string fails; non-string values and whitespace-only strings pass,
        // and an empty return means valid.
        if (inputFiled is string input && string.IsNullOrEmpty(input.ToString()))
        {
            return "Morate popuniti polje";
        }
        return "";
    }

    [Inject]
    private IJSRuntime jsruntime { get; set; }

    [Inject]
    private IEsirApiCalls apiCalls { get; set; }
 
    [Inject]
    private IDialogService DialogService { get; set; }

    private async Task AddOrUpdateItem()
    {
        if (!Validate())
            return;

        try
        {
            // Overwrites the item's labels with the selection, so labels not among the current
            // rates are dropped on save.
            esirItem.Labels = selectedLabels.ToArray();
            if (Id is null)
                await apiCalls.AddEsirItem(esirItem);
            else
                await apiCalls.UpdateEsirItem(esirItem);

            MudDialog.Close(DialogResult.Ok<bool>(true));
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
            MudDialog.Close(DialogResult.Ok<bool>(false));
        }
    }
    private bool Validate() {
        // An empty GTIN is allowed; otherwise its length must be 8 to 14, so a 13-character GTIN
        // passes and a 7-character one stops the save.
        if (!String.IsNullOrEmpty(esirItem.Gtin)) {
            if (esirItem.Gtin.Length < 8 || esirItem.Gtin.Length > 14) {
                Snackbar.Add("Gtin mora imati između 8 i 14 znakova",Severity.Error);
                return false;
            }
        }
        
        return true;
    }

    async Task GetMeasurementUnits()
    {
        _MeasurementUnits = await apiCalls.GetMeasurementUnits();
    }
}
