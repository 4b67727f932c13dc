/*
 * Lets the user build invoice lines by scanning a barcode or picking an article from a search box,
 * and reports the lines and their total to the parent. On init the article catalog is loaded from
 * the API, and its CodeName values are cut into batches of 100 for parallel search; in advance
 * mode the search covers only advance articles. A barcode adds one unit at once, while a search
 * pick fills in price and barcode and waits for Enter to add the typed quantity. Clicking a row
 * puts it into edit mode, so that Enter changes that row in place. Each add, edit or removal
 * recalculates the total and clears the inputs through Reset.
 */
using MudBlazor;
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Client.Components;
using Esir.Client.Pages;
using Esir.Client.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Esir.Client.Pages;
/// <summary>
/// Komponenta za unos stavki
/// </summary>
public partial class ItemLookupComponent : ComponentBase
{
    /// <summary>
    /// Snackbar
    /// </summary>
    [Inject]
    ISnackbar? Snackbar { get; set; }

    /// <summary>
    /// Api klijent
    /// </summary>
    [Inject]
    IEsirApiCalls ApiCalls { get; set; }

    /// <summary>
    /// Servis za prikaz dijaloga
    /// </summary>
    [Inject]
    IDialogService DialogService { get; set; }

    HashSet<string> _EsirTins { get; set; } = new HashSet<string>();
    HashSet<string> _EsirItemNames { get; set; } = new HashSet<string>();
    /// <summary>
    /// Starts at one, and Reset puts it back to one, so pressing Enter without typing a quantity
    /// adds a single unit.
    /// </summary>
    decimal _Quantity { get; set; } = decimal.One;
    /// <summary>
    /// When this list is non-empty, OnParametersSet makes _GridItems this very list object, so
    /// lines added here also appear in the parent's list.
    /// </summary>
    [Parameter]
    public List<EsirItemGrid> Items { get; set; } = new List<EsirItemGrid>();
    /// <summary>
    /// The full article catalog from the API; it stays empty if loading fails.
    /// </summary>
    List<EsirItemGrid> _Items { get; set; } = new List<EsirItemGrid>();
    /// <summary>
    /// The lines shown in the grid, kept apart from the catalog: new lines are copies made by
    /// MapEsirItemGrid.
    /// </summary>
    List<EsirItemGrid> _GridItems { get; set; } = new List<EsirItemGrid>();
    MudAutocomplete<string> mudAutoComplete = new();

    /// <summary>
    /// Promena u gridu
    /// </summary>
    [Parameter]
    public EventCallback<List<EsirItemGrid>> OnGridItemsChange { get; set; }

    /// <summary>
    /// Promena ukupnog iznosa u gridu
    /// </summary>
    [Parameter]
    public EventCallback<decimal> OnTotalGridItemsChange { get; set; }
    /// <summary>
    /// Stope poreza.
    /// </summary>
    [Parameter]
    public List<TaxRate> TaxRates { get; set; } = new List<TaxRate>();

    /// <summary>
    /// Izmeni stavku u gridu.
    /// </summary>
    bool _EditGridItem = false;

    [Parameter]
    public bool? ViewOnly { get; set; }

    [Parameter]
    public bool Copy { get; set; }

    /// <summary>
    /// Avans artikal
    /// </summary>
    [Parameter]
    public bool IsAdvance { get; set; }

    /// <summary>
    /// Bon artikal
    /// </summary>
    [Parameter]
    public bool IsVoucher { get; set; }

    /// <summary>
    /// CodeName values in batches of at most 100, built by GetItemNames for EsirItemsSearch.
    /// </summary>
    List<List<string>> _EsirItemsCodeName = new List<List<string>>();
    List<EsirItemGrid> _EsirAdvanceItems = new List<EsirItemGrid>();
    string _SelectedItemLabel = string.Empty;
    string _BarCode { get; set; }
    string _EsirItemName { get; set; }
    decimal _UnitPrice { get; set; }
    decimal _Total { get; set; }
    decimal _RowTotal { get; set; }
    /// <summary>
    /// The article being entered. In edit mode it is the grid row itself, so writes to it change
    /// the row directly.
    /// </summary>
    EsirItemGrid _Item { get; set; }
    MudNumericField<decimal> mudNumericField { get; set; }
    MudTextField<string> mudTextGtin { get; set; }

    void ClearItem()
    {
        Reset();
    }

    void ChangeItemLabel()
    {
        _Item.Labels = new List<string> { _SelectedItemLabel };
    }

    /// <summary>
    /// Each batch is filtered on a parallel worker with a case-insensitive substring match, and
    /// results are merged under a lock. The order of batches in the result can therefore vary
    /// between calls, though order within a batch is kept.
    /// </summary>
    async Task<IEnumerable<string>> EsirItemsSearch(List<List<string>> _EsirItemsCodeName, string? textSearch)
    {
        List<string> filtered = new List<string>();
        await Task.Run(() =>
        {
            Parallel.ForEach(_EsirItemsCodeName, names =>
            {
                List<string> filteredBatch = names.Where(x => x.Contains(textSearch, StringComparison.InvariantCultureIgnoreCase)).ToList();
                lock (filtered)
                {
                    filtered.AddRange(filteredBatch);
                }
            });
        });
        return filtered;
    }

    /// <summary>
    /// Matches on CodeName but returns Name. InitSelectedItem accepts a plain Name as well as Code,
    /// a space and Name.
    /// </summary>
    List<string> EsirItemsAdnvanceSearch(string value)
    {
        return _EsirAdvanceItems.Where(x => x.CodeName.Contains(value, StringComparison.InvariantCultureIgnoreCase)).Select(item => item.Name).ToList();
    }

    async Task<IEnumerable<string>> Search(string value)
    {
        List<string> filtered = new List<string>();
        if (IsAdvance)
        {
            filtered.AddRange(EsirItemsAdnvanceSearch(value));
        }
        else
        {
            filtered.AddRange(await EsirItemsSearch(_EsirItemsCodeName, value));
        }
        return filtered;
    }

    /// <summary>
    /// On failure only a snackbar is shown, and _Items stays empty, so no batches are built and the
    /// search finds nothing.
    /// </summary>
    async Task LoadItems()
    {
        try
        {
            _Items = await ApiCalls.GetEsirItems();
        }
        catch (Exception ex)
        {
            Snackbar.Add("Greška!" + Environment.NewLine + ex.Message, Severity.Error);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadItems();
        GetItemNames();
    }

    /// <summary>
    /// For example, 250 articles give batches of 100, 100 and 50, because the last range is cut to
    /// n - i.
    /// </summary>
    void GetItemNames()
    {
        if (_Items.Any())
        {
            int n = _Items.Count;
            for (int i = 0; i < n; i += 100)
            {
                _EsirItemsCodeName.Add(_Items.GetRange(i, Math.Min(100, n - i)).Select(i => i.CodeName).ToList());
            }
        }
    }

    /// <summary>
    /// On the first pass Blazor runs this after OnInitializedAsync has finished, so _Items is
    /// already loaded. The warning is shown again each time parameters are set while no advance
    /// articles exist.
    /// </summary>
    void InitAdvancedItems()
    {
        _EsirAdvanceItems = _Items.Where(item => Helpers.Utils.IsItemAdvance(item)).ToList();
        if (!_EsirAdvanceItems.Any())
        {
            Snackbar.Add("Kreirajte avans artikle", Severity.Warning, options => options.RequireInteraction = true);
        }
    }

    /// <summary>
    /// The first catalog article whose Code, a space and Name, or whose Name alone, equals the
    /// chosen text becomes _Item. Focus then moves to the quantity field, so the user can type a
    /// quantity and press Enter.
    /// </summary>
    void InitSelectedItem()
    {
        if (!string.IsNullOrEmpty(_EsirItemName))
        {
            var item = _Items.Where(x => x.Code + " " + x.Name == _EsirItemName || x.Name == _EsirItemName).FirstOrDefault();
            if (item != null)
            {
                _Item = item;
                _UnitPrice = _Item.UnitPrice;
                _BarCode = _Item.Gtin;
                _SelectedItemLabel = string.Join(";", _Item.Labels);
                mudNumericField.FocusAsync();
            }
        }
    }

    /// <summary>
    /// Needs an exact Gtin match. On a match only price and name are filled, and the line is then
    /// added by AddToGrid.
    /// </summary>
    void InitSelectedItemByTin()
    {
        if (_BarCode != null)
        {
            var item = _Items.Where(x => x.Gtin == _BarCode).FirstOrDefault();
            if (item != null)
            {
                _Item = item;
                _UnitPrice = _Item.UnitPrice;
                _EsirItemName = _Item.Name;
                mudNumericField.FocusAsync();
            }
        }
    }

    /// <summary>
    /// Outside edit mode a line is merged only when both code and the entered price match. For
    /// example, a line of article A at 100 with quantity 2 becomes quantity 5 when 3 more are
    /// entered at 100, but entering it at 90 adds a second line.
    /// </summary>
    void AddUpdateEsirGridItem()
    {
        if (_Item == null)
        {
            return;
        }
        if (_EditGridItem)
        {
            _Item.Quantity = _Quantity;
            _Item.UnitPrice = _UnitPrice;
        }
        else
        {
            var item = _GridItems.Where(x => x.Code == _Item.Code && x.UnitPrice == _UnitPrice).FirstOrDefault();
            if (item != null)
            {
                item.Quantity += _Quantity;
            }
            else
            {
                var gridItem = MapEsirItemGrid();
                _GridItems.Add(gridItem);
            }
        }
        OnGridItemsChange.InvokeAsync(_GridItems);
        CalculateTotal();
        Reset();
        mudTextGtin.FocusAsync();
    }

    /// <summary>
    /// Quantity and price come from the input fields, the rest from _Item. Labels is the same list
    /// object as the article's, and TotalAmount is copied, not recomputed.
    /// </summary>
    EsirItemGrid MapEsirItemGrid()
    {
        return new EsirItemGrid
        {
            Quantity = _Quantity,
            UnitPrice = _UnitPrice,
            Labels = _Item.Labels,
            Name = _Item.Name,
            Code = _Item.Code,
            CodeName = _Item.CodeName,
            Gtin = _Item.Gtin,
            MeasurementUnit = _Item.MeasurementUnit,
            TotalAmount = _Item.TotalAmount
        };
    }

    /// <summary>
    /// From GtinChanged this runs right after InitSelectedItemByTin has set _UnitPrice to
    /// _Item.UnitPrice, so matching on _Item.UnitPrice here agrees with the price-based match in
    /// AddUpdateEsirGridItem.
    /// </summary>
    void AddToGrid(EsirItemGrid item)
    {
        if (_Item != null)
        {
            EsirItemGrid itemGrid = new EsirItemGrid();
            // A scan always adds one unit. A line matching on both code and price is removed and a
            // copy of _Item is added with the old quantity plus one, so that line moves to the end.
            // For example, quantity 2 becomes 3. The grid never holds the catalog article itself.
            var existingItem = _GridItems.Where(x => x.Code == _Item.Code && x.UnitPrice == _Item.UnitPrice).FirstOrDefault();
            if (existingItem != null && existingItem.UnitPrice == _Item.UnitPrice)
            {
                _GridItems.Remove(existingItem);
                itemGrid = MapEsirItemGrid();
                itemGrid.Quantity = (existingItem.Quantity + decimal.One);
                itemGrid.UnitPrice = _UnitPrice;
                _GridItems.Add(itemGrid);
            }
            else
            {
                itemGrid = MapEsirItemGrid();
                itemGrid.Quantity = decimal.One;
                itemGrid.UnitPrice = _UnitPrice;
                _GridItems.Add(itemGrid);
            }
            OnGridItemsChange.InvokeAsync(_GridItems);
            CalculateTotal();
            Reset();
            mudTextGtin.FocusAsync();
        }
    }

    /// <summary>
    /// Leaves edit mode and clears every input, ending with quantity one. The grid lines are not
    /// touched.
    /// </summary>
    public void Reset()
    {
        _EditGridItem = false;
        _Quantity = decimal.Zero;
        _BarCode = string.Empty;
        _EsirItemName = string.Empty;
        _Quantity = decimal.One;
        _UnitPrice = decimal.Zero;
        _RowTotal = decimal.Zero;
        _Item = null;
        _SelectedItemLabel = string.Empty;
        mudAutoComplete.ClearAsync();
    }

    /// <summary>
    /// Because _Item becomes the clicked row, the next Enter changes this row's quantity and price
    /// in place rather than adding a line. A voucher keeps only its first label.
    /// </summary>
    private void Select(TableRowClickEventArgs<EsirItemGrid> item)
    {
        _EditGridItem = true;
        _UnitPrice = item.Item.UnitPrice;
        _BarCode = item.Item.Gtin;
        _Quantity = item.Item.Quantity;
        _EsirItemName = item.Item.Name;
        _RowTotal = _UnitPrice * _Quantity;
        _Item = item.Item;
        _SelectedItemLabel = string.Join(";", _Item.Labels);
        if (IsVoucher)
        {
            _SelectedItemLabel = item.Item.Labels.First();
        }
        mudNumericField.FocusAsync();
    }

    /// <summary>
    /// Only rows with a quantity above zero are offered for deletion, and only a confirmed dialog
    /// removes them. The parent learns of the change through the total callback raised by
    /// CalculateTotal.
    /// </summary>
    private async Task RemoveItem(EsirItemGrid itemToDelete)
    {
        if (itemToDelete != null)
        {
            if (itemToDelete.Quantity > decimal.Zero)
            {
                var parameters = new DialogParameters();
                parameters.Add("ContentText", "Da li ste sigurni da želite da izbacite ovaj artikal?");
                parameters.Add("ButtonText", "Obriši");
                parameters.Add("Color", Color.Error);
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
                var dialog = await DialogService.Show<DialogComponent>("Obriši", parameters, options).Result;
                if (!dialog.Canceled)
                {
                    _GridItems.Remove(itemToDelete);
                    CalculateTotal();
                    Reset();
                    StateHasChanged();
                }
            }
        }
    }

    /// <summary>
    /// The total is the sum of Quantity times UnitPrice, not TotalAmount. For example, 2 × 150 plus
    /// 1 × 99.90 gives 399.90, and an empty grid gives zero.
    /// </summary>
    public void CalculateTotal()
    {
        _Total = decimal.Zero;
        foreach (var item in _GridItems)
        {
            _Total += item.Quantity * item.UnitPrice;
        }
        OnTotalGridItemsChange.InvokeAsync(_Total);
        StateHasChanged();
    }

    /// <summary>
    /// Both the main Enter key and the keypad Enter add or update the current line.
    /// </summary>
    public void Enter(KeyboardEventArgs e)
    {
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            AddUpdateEsirGridItem();
        }
    }

    /// <summary>
    /// The arrow keys move focus between the barcode field and the search box.
    /// </summary>
    public void Focus(KeyboardEventArgs e)
    {
        if (e.Code == "ArrowRight")
        {
            mudAutoComplete.FocusAsync();
        }
        if (e.Code == "ArrowLeft")
        {
            mudTextGtin.FocusAsync();
        }
    }

    /// <summary>
    /// An empty Items list leaves the current grid as it is, so lines built here stay in place.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsAdvance)
        {
            InitAdvancedItems();
        }
        if (Items.Any())
        {
            _GridItems = Items;
        }
    }

    /// <summary>
    /// Empty text only clears the inputs; any other text is looked up as a barcode and added as one
    /// unit.
    /// </summary>
    async Task GtinChanged(string gtin)
    {
        _BarCode = gtin;
        // The field is rendered once with the scanned code, so that the empty text Reset gives it
        // afterwards is a change it is told of.
        StateHasChanged();
        await Task.Yield();
        if (string.IsNullOrEmpty(gtin))
        {
            Reset();
        }
        else
        {
            InitSelectedItemByTin();
            AddToGrid(_Item);
        }
    }

    /// <summary>
    /// Each text change tries to select an article at once, so a full match in the search box fills
    /// in price and barcode.
    /// </summary>
    void AutoCompleteTextChanged(string text)
    {
        _EsirItemName = text;
        InitSelectedItem();
    }

    /// <summary>
    /// Focus starts on the barcode field, so scanned codes land there without a click.
    /// </summary>
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await mudTextGtin.FocusAsync();
        }
    }
}
