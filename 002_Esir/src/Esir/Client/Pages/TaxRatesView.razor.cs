/*
 * Shows an authorized page at /taxes that lists tax rate groups as a MudBlazor tree, with a button
 * that refreshes them from the PFR unit through the API client. On initialization GetTaxRates
 * loads the stored groups and sets _TaxRateGroups, _CurrentRates (the first group) and
 * taxRatesInDB. GetAndSaveRates replaces the same fields after a refresh. BuildRenderTree reads
 * only those fields and _Loading: it shows a spinner while loading, a warning when no groups are
 * stored, and otherwise two folders, one for the current group's categories and one for every
 * group. Errors from the loads are reported through the snackbar rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Esir.Api.Sdc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Pages
{
    /// <summary>
    /// MudTreeView that gives the tax rates groups and the latest information about the rates of tax categories.
    /// </summary>
    [Authorize]
    [Route("/taxes")]
    public class TaxRatesView : ComponentBase
    {
        [Inject]
        private ISnackbar Snackbar { get; set; }
        [Inject]
        private Microsoft.JSInterop.IJSRuntime jsruntime { get; set; }
        [Inject] private IEsirApiCalls apiCalls { get; set; }


        /// <summary>
        /// Open state of the current-group folder; it starts open and is kept up to date by its
        /// ExpandedChanged callback, so a user's toggle survives re-renders.
        /// </summary>
        private bool _FolderOneExpanded = true;
        /// <summary>
        /// Becomes true once a load returns at least one group, or a refresh returns a current
        /// group with categories; while it is false the warning replaces the tree.
        /// </summary>
        public bool taxRatesInDB;
        bool _Loading;
        /// <summary>
        /// Starts as an empty group so it is not null before a load. After a load it refers to an
        /// element of _TaxRateGroups, so the current folder and that group's entry in the
        /// all-groups folder share the same category objects.
        /// </summary>
        TaxRateGroup _CurrentRates { get; set; } = new();
        /// <summary>
        /// Open state of the all-groups folder, closed at first.
        /// </summary>
        bool _AllTaxRates;
        /// <summary>
        /// Null until a load returns a value; the all-groups folder renders no children while it is
        /// null.
        /// </summary>
        TaxRateGroup[] _TaxRateGroups { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While a load is running only the spinner is emitted, so the header and the refresh
            // button are hidden until the load ends.
            if (_Loading)
            {
                builder.AddMarkupContent(0, "<div class=\"spinner\"></div>");
                return;
            }

            // Sequence numbers are fixed per call site so Blazor's diff can match frames between
            // renders; items emitted in loops reuse the same number on each pass.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "height:100px;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "float:left; text-align:left; ");
            builder.OpenComponent<MudText>(5);
            builder.AddAttribute(6, "Typo", Typo.h6);
            builder.AddAttribute(7, "Class", "m-3 ml-2 ");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(title => title.AddContent(9, "Poreske grupe")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n\r\n        ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "float:right;text-align:right; padding-bottom:30px");
            builder.OpenComponent<MudButton>(13);
            builder.AddAttribute(14, "Class", "m-3");
            builder.AddAttribute(15, "Variant", Variant.Filled);
            builder.AddAttribute(16, "StartIcon", Icons.Material.Filled.Download);
            builder.AddAttribute(17, "IconColor", Color.Primary);
            builder.AddAttribute(18, "Size", Size.Large);
            // The callback is created with this component as receiver, so Blazor re-renders when
            // GetAndSaveRates yields and again when it completes, which shows and then clears the
            // spinner.
            builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GetAndSaveRates));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(21, "Iščitaj iz PFR")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // With no stored groups the tree is skipped and the warning is the last thing
            // rendered.
            if (!taxRatesInDB)
            {
                builder.OpenComponent<MudAlert>(22);
                builder.AddAttribute(23, "Severity", Severity.Warning);
                builder.AddAttribute(24, "ChildContent", (RenderFragment)(alert =>
                    alert.AddMarkupContent(25, "Nema podataka o poreskim grupama u bazi podataka. Molim vas učitajte ih.")));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudPaper>(26);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudTreeView<string>>(28);
                paper.AddAttribute(29, "Style", "padding-bottom:30px");
                paper.AddAttribute(30, "ChildContent", (RenderFragment)(tree =>
                {
                    tree.OpenComponent<MudTreeViewItem<string>>(31);
                    tree.AddAttribute(32, "Text", "Aktuelne poreske grupe");
                    tree.AddAttribute(33, "Icon", _FolderOneExpanded ? Icons.Custom.Uncategorized.FolderOpen : Icons.Custom.Uncategorized.Folder);
                    tree.AddAttribute(34, "Expanded", _FolderOneExpanded);
                    // Expanded is only an input, so without this callback writing the new value
                    // back, the next render would restore the old open state.
                    tree.AddAttribute(35, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => _FolderOneExpanded = value));
                    tree.AddAttribute(36, "ChildContent", (RenderFragment)(current =>
                    {
                        // foreach gives each iteration its own category, so every ExpandedChanged
                        // callback writes IsExpanded on its own object. Because _CurrentRates is
                        // one of the elements of _TaxRateGroups, opening a category here also
                        // opens it under that group in the all-groups folder.
                        foreach (TaxCategory category in _CurrentRates.TaxCategories)
                        {
                            current.OpenComponent<MudTreeViewItem<string>>(37);
                            current.AddAttribute(38, "Text", $"Kategorija {category.Name}({category.CategoryType})");
                            current.AddAttribute(39, "Icon", category.IsExpanded ? Icons.Custom.Uncategorized.FolderOpen : Icons.Custom.Uncategorized.Folder);
                            current.AddAttribute(40, "Expanded", category.IsExpanded);
                            current.AddAttribute(41, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => category.IsExpanded = value));
                            current.AddAttribute(42, "ChildContent", (RenderFragment)(rates =>
                            {
                                foreach (TaxRate rate in category.TaxRates)
                                {
                                    rates.OpenComponent<MudTreeViewItem<string>>(43);
                                    // Label followed by the rate with two decimals: a label A with
                                    // rate 20 gives A(20.00%), using the current culture's decimal
                                    // separator.
                                    rates.AddAttribute(45, "Text", rate.Label + "(" + rate.Rate.ToString("F2") + "%)");
                                    rates.AddAttribute(46, "Icon", Icons.Material.Filled.Circle);
                                    rates.CloseComponent();
                                }
                            }));
                            current.CloseComponent();
                        }
                    }));
                    tree.CloseComponent();

                    tree.AddMarkupContent(47, "\r\n       \r\n        ");

                    tree.OpenComponent<MudTreeViewItem<string>>(48);
                    tree.AddAttribute(49, "Text", "Sve poreske stope");
                    tree.AddAttribute(50, "Icon", _AllTaxRates ? Icons.Custom.Uncategorized.FolderOpen : Icons.Custom.Uncategorized.Folder);
                    tree.AddAttribute(51, "Expanded", _AllTaxRates);
                    tree.AddAttribute(52, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => _AllTaxRates = value));
                    tree.AddAttribute(53, "ChildContent", (RenderFragment)(all =>
                    {
                        if (_TaxRateGroups == null)
                        {
                            return;
                        }
                        foreach (TaxRateGroup group in _TaxRateGroups)
                        {
                            all.OpenComponent<MudTreeViewItem<string>>(54);
                            // ValidFrom is concatenated through its ToString, so its format
                            // depends on its type and the current culture.
                            all.AddAttribute(55, "Text", "Poreska grupa " + group.GroupId + ", važi od: " + group.ValidFrom);
                            all.AddAttribute(56, "Icon", group.IsExpanded ? Icons.Custom.Uncategorized.FolderOpen : Icons.Custom.Uncategorized.Folder);
                            all.AddAttribute(57, "Expanded", group.IsExpanded);
                            all.AddAttribute(58, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => group.IsExpanded = value));
                            all.AddAttribute(59, "ChildContent", (RenderFragment)(categories =>
                            {
                                foreach (TaxCategory category in group.TaxCategories)
                                {
                                    categories.OpenComponent<MudTreeViewItem<string>>(60);
                                    categories.AddAttribute(61, "Text", $"Kategorija {category.Name}({category.CategoryType})");
                                    categories.AddAttribute(62, "Icon", category.IsExpanded ? Icons.Custom.Uncategorized.FolderOpen : Icons.Custom.Uncategorized.Folder);
                                    categories.AddAttribute(63, "Expanded", category.IsExpanded);
                                    categories.AddAttribute(64, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => category.IsExpanded = value));
                                    categories.AddAttribute(65, "ChildContent", (RenderFragment)(rates =>
                                    {
                                        foreach (TaxRate rate in category.TaxRates)
                                        {
                                            rates.OpenComponent<MudTreeViewItem<string>>(66);
                                            rates.AddAttribute(67, "Text", rate.Label + "(" + rate.Rate.ToString("F2") + "%)");
                                            rates.AddAttribute(68, "Icon", Icons.Material.Filled.Circle);
                                            rates.CloseComponent();
                                        }
                                    }));
                                    categories.CloseComponent();
                                }
                            }));
                            all.CloseComponent();
                        }
                    }));
                    tree.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders once when GetTaxRates yields, which shows the spinner, and again after
        /// this method completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                _Loading = true;
                await GetTaxRates();
                _Loading = false;
            }
            catch (Exception ex)
            {
                Snackbar.Add("Greška!" + Environment.NewLine + ex.Message, Severity.Error);
            }

        }

       

        /// <summary>
        /// Get tax rates from local database
        /// </summary>
        /// <returns></returns>
        async Task GetTaxRates()
        {
            try
            {
                // An empty array sets taxRatesInDB to false and shows the warning; a null result
                // leaves taxRatesInDB and _CurrentRates as they were.
                _TaxRateGroups = await apiCalls.GetTaxRates();
                if (_TaxRateGroups != null)
                {
                    taxRatesInDB = _TaxRateGroups.Any();
                    if (taxRatesInDB)
                    {
                        // No sorting happens here, so which group counts as current depends on the
                        // order the API returns.
                        _CurrentRates = _TaxRateGroups.First();
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are shown and swallowed, so OnInitializedAsync carries on and clears
                // _Loading.
                Snackbar.Add(ex.Message, Severity.Error);

            }
        }

        /// <summary>
        /// Refresh all tax rate groups from the PFR unit and save them to the local database.
        /// </summary>
        /// <returns></returns>
        async Task GetAndSaveRates()
        {
            try
            {
                _Loading = true;
                // The refresh result replaces the previous groups outright, before any check on
                // it.
                _TaxRateGroups = await apiCalls.GetAndSaveTaxRates();
                // If FirstOrDefault yields no group, the groups are re-sorted newest ValidFrom
                // first and the head becomes current.
                _CurrentRates = _TaxRateGroups.FirstOrDefault();
                if (_CurrentRates == null)
                {
                    _TaxRateGroups = _TaxRateGroups.OrderByDescending(x => x.ValidFrom).ToArray();
                    _CurrentRates = _TaxRateGroups.First();
                }
                // Only a current group with categories counts as loaded; the spinner is cleared
                // either way.
                if (_TaxRateGroups.Length > 0 && _CurrentRates.TaxCategories.Length > 0)
                {
                    taxRatesInDB = true;
                    // Requests a render in the middle of the handler; the render that follows the
                    // handler's completion is the one that reflects _Loading being false.
                    StateHasChanged();
                    Snackbar.Add("Uspešno učitane poreske grupe.", Severity.Success);
                }
                // Cleared whether or not the result counted as loaded, so an empty refresh returns
                // to the previous view without a success message.
                _Loading = false;
            }
            catch (Exception e)
            {
                // Also reset on failure so the header and button come back.
                _Loading = false;
                Snackbar.Add("Greška!" + Environment.NewLine + e.Message, Severity.Error);
            }
        }
    }
}
