/*
 * Renders the invoice list page, which can also run inside a dialog as a lookup picker when Lookup
 * is set. On start it restores the saved filters from session storage and builds the option lists
 * from the InvoiceType and TransactionType enums. It then loads invoices, through Search in lookup
 * mode or GetInvoices otherwise. BuildRenderTree draws the filter bar, the table with per-row
 * actions and, in lookup mode, accept and cancel buttons that close the cascaded dialog with the
 * selected invoice. Copying a row goes through GetInvoiceData, a confirmation dialog and
 * SaveToDto, which share _SelectedInvoice, _GridItems and _PaymentMethods. Outside lookup mode,
 * Dispose writes the filters back to session storage.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Client.Components;
using Esir.Client.Services;
using Esir.Client.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Pages
{
    [Route("/invoices")]
    [Authorize]
    public class Invoices : ComponentBase, IDisposable
    {
        #region Private variables

        /// <summary>
        /// The doubled braces in the interpolated string give single braces, so the pager receives
        /// the placeholders {first_item}, {last_item} and {all_items} and fills them in itself.
        /// </summary>
        private string infoFormat = $"{{first_item}}-{{last_item}} od {{all_items}}";
        /// <summary>
        /// Row number that SelectedRowClassFunc last marked as selected. -1 means no row is marked.
        /// </summary>
        private int selectedRowNumber = -1;

        /// <summary>
        /// Emitted as raw markup at the top of every render. BuildRenderTree uses these classes:
        /// cursor-wait while printing, lookup-view in lookup mode and selected for the highlighted
        /// row. The media query narrows dense table cell padding on screens up to 1436px wide.
        /// </summary>
        private const string PageStyle = @"<style>
    .selected {
        background-color: #d1e0e7 !important;
    }

        .selected > td {
            color: #0D47A1 !important;
        }

    .cursor-wait {
        cursor: wait;
    }

    .date-picker-filter {
        min-width: 100px;
        margin-right: 8px;
        max-width: 160px;
    }

    .btn-group {
        display: flex;
        flex-direction: row;
        float: right;
        align-self: end;
        margin-top: 10px;
    }

    .invoice-type-picker {
        min-width: 200px;
        max-width: 200px;
    }

    .mud-select {
        flex-grow: 0;
        margin-right: 8px;
    }

    .mud-input-control {
        flex: none;
    }

    .select-transaction {
        min-width: 200px;
        max-width: 200px
    }

    .btn-group-primary {
        margin-top: -5px;
    }

    .lookup-view {
        margin: 0px 20px 0px 20px;
        overflow-x: scroll;
        overflow-y: auto;
        text-align: justify;
    }

    .date-picker-clear {
        height: 45px;
        margin-right: 8px;
    }

    @media screen and (max-width: 1436px) {

        .mud-table-dense * .mud-table-row .mud-table-cell {
            padding: 6px 24px 6px 16px;
            padding-inline-start: 16px;
            padding-inline-end: 1px;
        }
    }
</style>
";

        #endregion Private variables

        #region Protected 

        /// <summary>
        /// Null means loading, and BuildRenderTree then shows only the spinner instead of the
        /// filters and table. Search and ClearFields set it to null before fetching.
        /// </summary>
        protected List<EsirInvoiceView>? invoices;

        #endregion Protected variables

        #region Lookup table  

        /// <summary>
        /// Items of the invoice being copied. GetInvoiceData fills this list and SaveToDto maps it
        /// into the copy request.
        /// </summary>
        private List<EsirItemGrid> _GridItems { get; set; } = new();
        /// <summary>
        /// Raw payment rows of the invoice being copied. GetInvoiceData merges them by payment type
        /// into _PaymentMethods.
        /// </summary>
        private List<IssuePaymentTypesGrid> _PaymentTypes = new();
        private List<SignInvoicePayment> _PaymentMethods { get; set; } = new();

        /// <summary>
        /// Options for the transaction type select, one per enum value, built once by GetEnums.
        /// </summary>
        private List<TransactionTypeEnumWrapper> _TransactionTypes = new();
        /// <summary>
        /// Current transaction type choice. A wrapper holding a null enum means no transaction type
        /// filter. Every clear path stores such a wrapper rather than null, so render can read its
        /// text.
        /// </summary>
        private TransactionTypeEnumWrapper _TransactionType { get; set; } = new() { TransactionTypeEnum = null };

        /// <summary>
        /// One wrapper per InvoiceType value. These are the select options and also the fallback
        /// filter when no selection exists.
        /// </summary>
        private List<InvoiceTypeEnumWrapper> _InvoiceTypes { get; set; } = new();
        /// <summary>
        /// Text of the invoice number field. It reaches filters only when Search runs outside
        /// lookup mode.
        /// </summary>
        private string _InvoiceNumber { get; set; }

        /// <summary>
        /// Captured from the rendered table in BuildRenderTree. SelectedRowClassFunc reads its
        /// SelectedItem.
        /// </summary>
        private MudTable<EsirInvoiceView>? mudTable;
        /// <summary>
        /// Set by row selection and by CopyInvoice. PickInvoice, CopyInvoice, GetInvoiceData and
        /// the lookup accept button read it.
        /// </summary>
        private EsirInvoiceView _SelectedInvoice;
        /// <summary>
        /// Request sent to SearchInvoices. The date pickers and the defective checkbox write into
        /// it directly. Invoice types, transaction type and number are held in separate fields and
        /// copied in by Search.
        /// </summary>
        public EsirInvoiceFilters filters { get; set; } = new();

        /// <summary>
        /// Snapshot stored under the "InvoiceFilterState" session key. SetInvoicesFilters reads it
        /// and SaveInvoiceFilterState rebuilds it.
        /// </summary>
        private InvoiceFilterState? _InvoiceFilterState { get; set; } = new();

        #endregion Lookup table

        #region Filter fields

        /// <summary>
        /// Null makes Search send every invoice type. An empty sequence, as left by ClearFields,
        /// makes Search send an empty type list.
        /// </summary>
        private IEnumerable<InvoiceTypeEnumWrapper>? _SelectedInvoiceTypes { get; set; }
        private InvoiceTypeEnumWrapper? _SelectedInvoiceType { get; set; }

        #endregion Filter fields

        #region Injected services

        /// <summary>
        /// Supplied only when the page is hosted in a dialog. PickInvoice closes it with the chosen
        /// invoice and Cancel cancels it. It is null when the page is reached by its route.
        /// </summary>
        [CascadingParameter] public MudDialogInstance? mudDialogInstance { get; set; }
        [Inject] private ISessionStorageService SessionStorageService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }

        [Inject] private IEsirApiCalls ApiCalls { get; set; }

        #endregion Injected services

        #region Public Parameters

        /// <summary>
        /// Used in lookup mode only. Each value is cast to InvoiceType by SetSelectedInvoiceType,
        /// and a null element makes that cast throw, which OnInitializedAsync shows in the
        /// snackbar.
        /// </summary>
        [Parameter] public List<int?>? InvoiceTypeParam { get; set; }
        /// <summary>
        /// Switches the page to picker mode. The number field, the defective checkbox, the row
        /// actions and filter saving are dropped, and accept and cancel buttons are added.
        /// </summary>
        [Parameter] public bool Lookup { get; set; } = false;
        /// <summary>
        /// In lookup mode with InvoiceTypeParam given, preselects the Sale transaction type.
        /// </summary>
        [Parameter] public bool Refund { get; set; } = false;
        /// <summary>
        /// Set to true by CopyInvoice and reset to false after the copy has been issued.
        /// </summary>
        [Parameter] public bool Copy { get; set; } = false;

        /// <summary>
        /// When both this and TransactionType hold their zero value in lookup mode, Search and
        /// Refresh pass results through FilterSaleForVoucher.
        /// </summary>
        [Parameter] public InvoiceType InvoiceType { get; set; }
        [Parameter] public TransactionType TransactionType { get; set; }

        /// <summary>
        /// Restores the last saved filters into both the bound UI fields and filters, so the first
        /// GetInvoices call already uses them. Without saved state, both dates start at the current
        /// local date and time.
        /// </summary>
        private async Task SetInvoicesFilters()
        {
            _InvoiceFilterState = await SessionStorageService.GetItem<InvoiceFilterState>("InvoiceFilterState");
            if (_InvoiceFilterState is not null)
            {
                filters.SdcTimeFrom = _InvoiceFilterState.DateFrom;
                filters.SdcTimeTo = _InvoiceFilterState.DateTo;
                _InvoiceNumber = filters.InvoiceNumber = _InvoiceFilterState.InvoiceNumber;
                // The defective checkbox is not shown in lookup mode, so its saved value is not
                // applied there.
                filters.ShowDefective = !Lookup && _InvoiceFilterState.ShowDefective;
                // A saved transaction type is applied to the select wrapper and to the request.
                // Without one, both keep their empty values.
                if (_InvoiceFilterState.TransactionType is not null)
                {
                    _TransactionType = new(_InvoiceFilterState.TransactionType.Value);
                    filters.TransactionType = _InvoiceFilterState.TransactionType!.Value;
                }
                // A null saved list leaves _SelectedInvoiceTypes null, so a later Search sends all
                // types.
                _SelectedInvoiceTypes = _InvoiceFilterState.InvoiceType?.Select(i => new InvoiceTypeEnumWrapper(i));
                filters.InvoiceType = _InvoiceFilterState.InvoiceType?.ToList();
            }
            else
            {
                filters.SdcTimeFrom = DateTime.Now;
                filters.SdcTimeTo = DateTime.Now;

            }
            // Re-renders so the restored values show in the filter controls.
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Builds one tooltip line per payment as name, colon and amount with the "N2" format. For
        /// example, Name "Cash" and Value 1234.5 give "Cash: 1,234.50" under an en-US culture. A
        /// payment with a null Value throws.
        /// </summary>
        private List<string> GetPaymentText(List<EsirPaymentType> payments)
        {
            return payments.Select(p => string.Format(p.Name + ": " + p.Value!.Value!.ToString("N2"))).ToList();
        }


        #endregion Public Parameters

        #region Layout

        /// <summary>
        /// Builds the page by hand instead of from markup. Each frame has a constant sequence
        /// number that rises in source order, which Blazor's diffing uses to match frames between
        /// renders. A new element therefore needs its own unused number and must not reuse an
        /// existing one. Gaps such as 39 and 49 are allowed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PageStyle);
            builder.OpenElement(1, "div");
            // Both classes can apply at once, for example cursor-wait and lookup-view while
            // printing from a lookup dialog.
            builder.AddAttribute(2, "class", (IsPrinting ? "cursor-wait" : "") + " " + (Lookup ? "lookup-view" : ""));

            builder.OpenComponent<MudText>(3);
            builder.AddAttribute(4, "Typo", Typo.h6);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Pregled računa")));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(6);
            builder.AddAttribute(7, "Style", "width: 100%");
            builder.AddAttribute(8, "DividerType", DividerType.FullWidth);
            builder.AddAttribute(9, "Class", "mt-3");
            builder.CloseComponent();

            // Only the heading and the spinner show while invoices is null, so the filters
            // disappear during each search.
            if (invoices == null)
            {
                builder.AddMarkupContent(10, "<div class=\"spinner\"></div>");
            }
            else
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "d-flex  flex-wrap my-4");

                builder.OpenComponent<MudSelect<InvoiceTypeEnumWrapper>>(13);
                // The select's own text is replaced by GetMultiSelectionText, which lists the
                // names of the selected types.
                builder.AddAttribute(14, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
                builder.AddAttribute(15, "MultiSelection", true);
                builder.AddAttribute(16, "Margin", Margin.Dense);
                builder.AddAttribute(17, "Label", "Vrsta računa");
                builder.AddAttribute(18, "Placeholder", "Vrsta računa");
                builder.AddAttribute(19, "Class", "invoice-type-picker mr-2");
                builder.AddAttribute(20, "Variant", Variant.Outlined);
                builder.AddAttribute(21, "Value", _SelectedInvoiceType);
                builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<InvoiceTypeEnumWrapper>(this, value => _SelectedInvoiceType = value));
                // The multi-selection binds through SelectedValues, and _SelectedInvoiceTypes is
                // what Search reads. The single Value binding is not used by the search.
                builder.AddAttribute(23, "SelectedValues", _SelectedInvoiceTypes);
                builder.AddAttribute(24, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<InvoiceTypeEnumWrapper>>(this, values => _SelectedInvoiceTypes = values));
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var item in _InvoiceTypes)
                    {
                        options.OpenComponent<MudSelectItem<InvoiceTypeEnumWrapper>>(0);
                        options.AddAttribute(1, "Value", item);
                        options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, item.InvoiceTypeText)));
                        options.CloseComponent();
                    }
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudSelect<TransactionTypeEnumWrapper>>(26);
                builder.AddAttribute(27, "Margin", Margin.Dense);
                builder.AddAttribute(28, "Label", "Tip transakcije");
                builder.AddAttribute(29, "Placeholder", "Tip transakcije");
                builder.AddAttribute(30, "Class", "mr-2 select-transaction");
                builder.AddAttribute(31, "Variant", Variant.Outlined);
                builder.AddAttribute(32, "Clearable", true);
                // The clear button and a null ValueChanged both store a wrapper with a null enum,
                // so later code never meets a null _TransactionType.
                builder.AddAttribute(33, "OnClearButtonClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearTransactionType));
                builder.AddAttribute(34, "Text", _TransactionType.TransactionTypeText);
                builder.AddAttribute(35, "Value", _TransactionType);
                builder.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<TransactionTypeEnumWrapper>(this, value => _TransactionType = value ?? new() { TransactionTypeEnum = null }));
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var item in _TransactionTypes)
                    {
                        options.OpenComponent<MudSelectItem<TransactionTypeEnumWrapper>>(0);
                        options.AddAttribute(1, "Value", item);
                        options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, item.TransactionTypeText)));
                        options.CloseComponent();
                    }
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudDatePicker>(38);
                builder.AddAttribute(40, "Editable", true);
                builder.AddAttribute(41, "ErrorText", "Uneti datum nije validan");
                builder.AddAttribute(42, "Class", "date-picker-filter");
                builder.AddAttribute(43, "Variant", Variant.Outlined);
                builder.AddAttribute(44, "Margin", Margin.Dense);
                builder.AddAttribute(45, "Label", "Od");
                // The dates go straight into filters, so Search and GetInvoices use them. Refresh
                // sends fresh filters and leaves them out.
                builder.AddAttribute(46, "Date", filters.SdcTimeFrom);
                builder.AddAttribute(47, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => filters.SdcTimeFrom = value));
                builder.CloseComponent();

                builder.OpenComponent<MudDatePicker>(48);
                builder.AddAttribute(50, "Editable", true);
                builder.AddAttribute(51, "ErrorText", "Uneti datum nije validan");
                builder.AddAttribute(52, "Class", "date-picker-filter");
                builder.AddAttribute(53, "Variant", Variant.Outlined);
                builder.AddAttribute(54, "Margin", Margin.Dense);
                builder.AddAttribute(55, "Label", "Do");
                builder.AddAttribute(56, "Date", filters.SdcTimeTo);
                builder.AddAttribute(57, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => filters.SdcTimeTo = value));
                builder.CloseComponent();

                // In lookup mode the invoice number field and the defective checkbox are left out,
                // and their saved values are not sent with the search.
                if (!Lookup)
                {
                    builder.OpenComponent<MudTextField<string>>(58);
                    // Pressing Enter in this field runs the same search as the search button,
                    // through OnKeyUp.
                    builder.AddAttribute(59, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
                    builder.AddAttribute(60, "Variant", Variant.Outlined);
                    builder.AddAttribute(61, "Margin", Margin.Dense);
                    builder.AddAttribute(62, "Class", "mr-2");
                    builder.AddAttribute(63, "Label", "Broj računa");
                    builder.AddAttribute(64, "Value", _InvoiceNumber);
                    builder.AddAttribute(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _InvoiceNumber = value));
                    builder.CloseComponent();

                    builder.OpenComponent<MudCheckBox<bool>>(66);
                    builder.AddAttribute(67, "Class", "m-2");
                    builder.AddAttribute(68, "Label", "Neispravni");
                    builder.AddAttribute(69, "Value", filters.ShowDefective);
                    builder.AddAttribute(70, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => filters.ShowDefective = value));
                    builder.CloseComponent();
                }

                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "btn-group-primary d-flex");

                builder.OpenComponent<MudIconButton>(73);
                builder.AddAttribute(74, "Icon", Icons.Material.Filled.Search);
                builder.AddAttribute(75, "Class", "m-2");
                builder.AddAttribute(76, "Variant", Variant.Filled);
                // The search button applies the current field values. The clear button runs Reset,
                // which clears everything and reloads with empty filters.
                builder.AddAttribute(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
                builder.AddAttribute(78, "Color", Color.Primary);
                builder.CloseComponent();

                builder.OpenComponent<MudIconButton>(79);
                builder.AddAttribute(80, "Icon", Icons.Material.Filled.Clear);
                builder.AddAttribute(81, "Class", "m-2");
                builder.AddAttribute(82, "Variant", Variant.Filled);
                builder.AddAttribute(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
                builder.AddAttribute(84, "Color", Color.Primary);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();

                // Selecting a row stores it in _SelectedInvoice, and RowClassFunc highlights it. A
                // double click on the table runs PickInvoice. Outside a dialog, that opens the
                // preview of a signed invoice.
                builder.OpenComponent<MudTable<EsirInvoiceView>>(85);
                builder.AddAttribute(86, "SelectedItemChanged", EventCallback.Factory.Create<EsirInvoiceView>(this, SetSelectedInvoice));
                builder.AddAttribute(87, "RowClassFunc", new Func<EsirInvoiceView, int, string>(SelectedRowClassFunc));
                builder.AddAttribute(88, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickInvoice));
                builder.AddAttribute(89, "Dense", true);
                builder.AddAttribute(90, "Items", invoices);
                builder.AddAttribute(91, "Hover", true);
                builder.AddAttribute(92, "Breakpoint", Breakpoint.Sm);
                // Twelve header cells. The row template must keep the same count and order of
                // cells, or the columns will shift.
                builder.AddAttribute(93, "HeaderContent", (RenderFragment)(header =>
                {
                    AddHeader(header, 0, "Rbr.");
                    AddHeader(header, 1, "PFR br. računa");
                    AddHeader(header, 2, "Datum izdavanja");
                    AddHeader(header, 3, "Vrsta računa");
                    AddHeader(header, 4, "Tip transakcije");
                    AddHeader(header, 5, "Iznos", "text-align:right");
                    AddHeader(header, 6, null);
                    AddHeader(header, 7, "Kupac");
                    AddHeader(header, 8, "Ref. broj");
                    AddHeader(header, 9, "Ref. vreme");
                    AddHeader(header, 10, "Status");
                    AddHeader(header, 11, null);
                }));
                // Each row renders twelve cells in header order: six text cells, a payment
                // tooltip, three text cells, the status cell and the action cell.
                builder.AddAttribute(94, "RowTemplate", (RenderFragment<EsirInvoiceView>)(context => row =>
                {
                    AddCell(row, 0, "Rbr.", context.TotalCounterText);
                    AddCell(row, 1, "PFR br. računa", context.InvoiceNumber);
                    // Unsigned rows have no SdcDateTime and show an empty date.
                    AddCell(row, 2, "Datum izdavanja", context.SdcDateTime == null ? "" : Convert.ToDateTime(context.SdcDateTime).ToString("dd.MM.yyyy. HH:mm:ss"));
                    AddCell(row, 3, "Vrsta računa", context.InvoiceTypeText);
                    AddCell(row, 4, "Tip transakcije", context.TransactionTypeText);
                    AddCell(row, 5, "Iznos", context.TotalAmountToString, "text-align:right");

                    // The info icon shows a tooltip with one line per payment from GetPaymentText.
                    // Nothing is listed when PaymentTypes is null.
                    row.OpenComponent<MudTd>(6);
                    row.AddAttribute(7, "Style", "padding: 0px");
                    row.AddAttribute(8, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudTooltip>(0);
                        cell.AddAttribute(1, "ChildContent", (RenderFragment)(icon =>
                        {
                            icon.OpenComponent<MudIcon>(0);
                            icon.AddAttribute(1, "Color", Color.Primary);
                            icon.AddAttribute(2, "Icon", Icons.Material.Filled.Info);
                            icon.AddAttribute(3, "Size", Size.Small);
                            icon.CloseComponent();
                        }));
                        cell.AddAttribute(2, "TooltipContent", (RenderFragment)(tooltip =>
                        {
                            if (context.PaymentTypes != null)
                            {
                                foreach (var payment in GetPaymentText(context.PaymentTypes))
                                {
                                    tooltip.OpenComponent<MudText>(0);
                                    tooltip.AddAttribute(1, "Typo", Typo.body2);
                                    tooltip.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, payment)));
                                    tooltip.CloseComponent();
                                }
                            }
                        }));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    AddCell(row, 9, "Kupac", context.BuyerId);
                    AddCell(row, 10, "Ref. broj", context.ReferentDocumentNumber);
                    AddCell(row, 11, "Ref. vreme", context.ReferentDocumentDTText);

                    row.OpenComponent<MudTd>(12);
                    row.AddAttribute(13, "DataLabel", "Status");
                    row.AddAttribute(14, "ChildContent", (RenderFragment)(cell =>
                    {
                        // Only voucher invoices show a status label. Other rows leave this cell
                        // empty.
                        if (context.IsVoucher)
                        {
                            cell.OpenComponent<MudText>(0);
                            cell.AddAttribute(1, "Style", "font-size:inherit");
                            cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Vaučer")));
                            cell.CloseComponent();
                        }
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(15);
                    row.AddAttribute(16, "DataLabel", "");
                    row.AddAttribute(17, "Style", "text-align:center");
                    row.AddAttribute(18, "ChildContent", (RenderFragment)(cell =>
                    {
                        // Lookup rows get no actions. A signed row, one with SdcDateTime set, gets
                        // preview, copy and print, and print is disabled while IsPrinting is true.
                        // An unsigned row gets only the refresh button, which runs
                        // TryUpdateInvoice.
                        if (!Lookup)
                        {
                            if (context.SdcDateTime != null)
                            {
                                AddIconButton(cell, 0, Icons.Material.Filled.Preview, EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowInvoicePreview(context)));
                                AddIconButton(cell, 1, Icons.Material.Filled.FileCopy, EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyInvoice(context)));
                                AddIconButton(cell, 2, Icons.Material.Filled.Print, EventCallback.Factory.Create<MouseEventArgs>(this, () => Printinvoice(context.Id)), IsPrinting);
                            }
                            else
                            {
                                AddIconButton(cell, 3, Icons.Material.Filled.Refresh, EventCallback.Factory.Create<MouseEventArgs>(this, () => TryUpdateInvoice(context.RequestId, context.Id)));
                            }
                        }
                    }));
                    row.CloseComponent();
                }));
                builder.AddAttribute(95, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(0);
                    // The pager receives the placeholder template built in infoFormat.
                    pager.AddAttribute(1, "InfoFormat", infoFormat ?? "");
                    pager.AddAttribute(2, "RowsPerPageString", "Broj računa po stranici");
                    pager.CloseComponent();
                }));
                // Stores the table instance after it is created, so SelectedRowClassFunc can read
                // its SelectedItem.
                builder.AddComponentReferenceCapture(96, value => mudTable = (MudTable<EsirInvoiceView>)value);
                builder.CloseComponent();

                if (Lookup)
                {
                    builder.OpenComponent<MudDivider>(97);
                    builder.AddAttribute(98, "Style", "width: 100%");
                    builder.AddAttribute(99, "DividerType", DividerType.FullWidth);
                    builder.AddAttribute(100, "Class", "mt-3");
                    builder.CloseComponent();

                    builder.OpenElement(101, "div");
                    builder.AddAttribute(102, "class", "d-flex btn-group");

                    builder.OpenComponent<MudButton>(103);
                    builder.AddAttribute(104, "Variant", Variant.Filled);
                    builder.AddAttribute(105, "Color", Color.Primary);
                    // Accept stays disabled until a row has been selected, because PickInvoice
                    // does nothing without a selection.
                    builder.AddAttribute(106, "Disabled", _SelectedInvoice == null);
                    builder.AddAttribute(107, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PickInvoice));
                    builder.AddAttribute(108, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Prihvati")));
                    builder.CloseComponent();

                    builder.OpenComponent<MudButton>(109);
                    builder.AddAttribute(110, "Class", "ml-3");
                    builder.AddAttribute(111, "Variant", Variant.Filled);
                    builder.AddAttribute(112, "Color", Color.Primary);
                    builder.AddAttribute(113, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    builder.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Odustani")));
                    builder.CloseComponent();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives the cell its own sequence space, so the inner numbers can restart at 0
        /// for every call without clashing with the caller's numbers. A null text gives an empty
        /// header cell, and the style is added only when given.
        /// </summary>
        private static void AddHeader(RenderTreeBuilder builder, int sequence, string? text, string? style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            if (style is not null)
            {
                builder.AddAttribute(1, "Style", style);
            }
            if (text is not null)
            {
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wrapped in a region for the same reason as AddHeader. The value is rendered through
        /// AddContent as text, and a null value renders nothing.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, object? value, string? style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            if (style is not null)
            {
                builder.AddAttribute(1, "Style", style);
            }
            builder.AddAttribute(2, "DataLabel", dataLabel);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, value)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wrapped in a region like the other helpers, so the action buttons can use sequence 0 to
        /// 3 inside the cell.
        /// </summary>
        private static void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Color", Color.Primary);
            // Always passed, so that a button disabled on one render is enabled again on the next.
            builder.AddAttribute(2, "Disabled", disabled);
            builder.AddAttribute(3, "Icon", icon);
            builder.AddAttribute(4, "Size", Size.Small);
            builder.AddAttribute(5, "OnClick", onClick);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion Layout

        #region Component Functions
        #region Events

        /// <summary>
        /// Filters are restored before the try block, so a session storage failure here is not
        /// caught by it. GetEnums must run before Search, because Search falls back to
        /// _InvoiceTypes when no type is selected. In lookup mode the restored start date and
        /// invoice types are overridden. Outside lookup mode, GetInvoices sends the restored
        /// filters as they stand.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

            await SetInvoicesFilters();
            try
            {
                GetEnums();
                if (Lookup)
                {
                    // Replaces the restored start date with the first day of the current month.
                    // The end date keeps its restored or current value.
                    SetFilterDate();
                    if (InvoiceTypeParam != null)
                    {
                        SetSelectedInvoiceType();
                        if (Refund)
                        {
                            // A wrapper with Sale, set after the filters were restored, so it
                            // replaces any saved transaction type.
                            _TransactionType = new() { TransactionTypeEnum = Esir.Api.Sdc.TransactionType.Sale };
                        }
                    }
                    await Search();
                }
                else
                {
                    await GetInvoices();
                }
            }
            catch (Exception e)
            {
                Snackbar.Add(e.Message, Severity.Error);
            }

        }

        /// <summary>
        /// Gives the same empty wrapper as the select's ValueChanged handler for a null value, so
        /// the next Search sends no transaction type.
        /// </summary>
        private void ClearTransactionType()
        {
            _TransactionType = new() { TransactionTypeEnum = null };
        }

        /// <summary>
        /// Replaces any restored selection with one wrapper per InvoiceTypeParam value. For
        /// example, two values give a selection of two invoice types.
        /// </summary>
        private void SetSelectedInvoiceType()
        {
            _SelectedInvoiceTypes = new List<InvoiceTypeEnumWrapper>();
            var list = _SelectedInvoiceTypes.ToList();
            foreach (var item in this.InvoiceTypeParam)
            {
                list.Add(new() { InvoiceTypeEnum = (InvoiceType)item });
            }

            _SelectedInvoiceTypes = list;

        }

        /// <summary>
        /// Saving runs only outside lookup mode, so a picker dialog never overwrites the page's
        /// saved filters. The method is async void, so nothing awaits the save.
        /// </summary>
        public async void Dispose()
        {
            if (!Lookup)
            {
                await SaveInvoiceFilterState();
            }
        }

        /// <summary>
        /// Builds a fresh snapshot, so a transaction type that has been cleared stays null. Number,
        /// transaction type and invoice types come from the UI fields rather than from filters, so
        /// unsearched edits are saved too. With no selection, InvoiceType is null, and on restore
        /// that means all types.
        /// </summary>
        private async Task SaveInvoiceFilterState()
        {
            _InvoiceFilterState = new();
            _InvoiceFilterState.DateFrom = filters.SdcTimeFrom == null ? null : filters.SdcTimeFrom.Value;
            _InvoiceFilterState.DateTo = filters.SdcTimeTo == null ? null : filters.SdcTimeTo.Value;
            _InvoiceFilterState.InvoiceNumber = this._InvoiceNumber;
            _InvoiceFilterState.ShowDefective = filters.ShowDefective;
            if (_TransactionType.TransactionTypeEnum is not null)
            {
                _InvoiceFilterState.TransactionType = _TransactionType.TransactionTypeEnum!.Value;
            }

            _InvoiceFilterState.InvoiceType = _SelectedInvoiceTypes?.Select(x => x.InvoiceTypeEnum).ToList();
            await SessionStorageService.SetItem<InvoiceFilterState>("InvoiceFilterState", _InvoiceFilterState);
        }
        #endregion Events

        #region Filters
        /// <summary>
        /// Only the Enter and NumpadEnter keys start a search. A failed search is shown in the
        /// snackbar and leaves an empty list, so the filters stay on screen.
        /// </summary>
        public async Task OnKeyUp(KeyboardEventArgs e)
        {
            // Compares physical key codes, so both the main Enter key and the keypad Enter key
            // trigger the search.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                try
                {
                    await Search();
                }
                catch (Exception ex)
                {
                    // An empty list replaces the null that Search left, so the table renders empty
                    // instead of the spinner.
                    invoices = new();
                    Snackbar.Add(ex.Message, Severity.Error);
                }
            }
        }
        #endregion Filters
        #endregion Component Functions

        #region Invoices data

        /// <summary>
        /// Sends filters without copying the UI fields into them. It is used on first load, when
        /// SetInvoicesFilters has already filled filters, and after TryUpdateInvoice.
        /// </summary>
        private async Task GetInvoices()
        {
            this.invoices = await ApiCalls.SearchInvoices(this.filters);
            await InvokeAsync(StateHasChanged);
        }

        private async Task Search()
        {
            // Clearing the list shows the spinner while the request is awaited.
            invoices = null;
            filters.TransactionType = _TransactionType?.TransactionTypeEnum;
            filters.InvoiceType = new();
            // In lookup mode the number field is hidden, so any typed or restored number is not
            // sent.
            filters.InvoiceNumber = Lookup ? null : _InvoiceNumber;
            // With no selection every known type is sent. For example, with a null selection and
            // every InvoiceType value in _InvoiceTypes, the request lists all of them. An empty
            // selection sends an empty list.
            if (_SelectedInvoiceTypes is null)
            {
                foreach (var item in _InvoiceTypes)
                {
                    filters.InvoiceType.Add(item.InvoiceTypeEnum);
                }
            }
            else
            {
                foreach (var item in _SelectedInvoiceTypes)
                {
                    filters.InvoiceType.Add(item.InvoiceTypeEnum);
                }
            }
            // The post-filter runs only in lookup mode when both the InvoiceType and
            // TransactionType parameters are zero.
            invoices = await ApiCalls.SearchInvoices(filters);
            if (Lookup && InvoiceType == 0 && TransactionType == 0)
                invoices = FilterSaleForVoucher(invoices);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Ignores the filters field and searches with a new, empty request. It is used by Reset
        /// after the fields have been cleared.
        /// </summary>
        protected async Task Refresh()
        {
            this.invoices = await ApiCalls.SearchInvoices(new());
            if (Lookup && InvoiceType == 0 && TransactionType == 0)
                invoices = FilterSaleForVoucher(invoices);
            StateHasChanged();
        }

        /// <summary>
        /// Appends to the option lists, so it is called once during initialization. A second call
        /// would add duplicates.
        /// </summary>
        private void GetEnums()
        {
            foreach (TransactionType t in Enum.GetValues(typeof(TransactionType)))
            {
                _TransactionTypes.Add(new(t));
            }
            foreach (InvoiceType t in Enum.GetValues(typeof(InvoiceType)))
            {
                _InvoiceTypes.Add(new(t));
            }
        }

        /// <summary>
        /// Fields are cleared first, so the spinner and the empty filter controls show before the
        /// reload.
        /// </summary>
        private async Task Reset()
        {
            await ClearFields();
            await Refresh();
        }

        /// <summary>
        /// A new filters object also clears the date pickers and the defective checkbox. The
        /// invoice type selection becomes an empty list rather than null.
        /// </summary>
        private async Task ClearFields()
        {
            invoices = null;
            _InvoiceNumber = "";
            filters = new();
            _SelectedInvoiceTypes = new List<InvoiceTypeEnumWrapper>();
            _TransactionType = new() { TransactionTypeEnum = null };

            // The saved state is removed, and Dispose writes it again when the page is left
            // outside lookup mode.
            await SessionStorageService.RemoveItem("InvoiceFilterState");
        }

        /// <summary>
        /// Called by the table's SelectedItemChanged. The stored row also enables the lookup accept
        /// button.
        /// </summary>
        private void SetSelectedInvoice(EsirInvoiceView item)
        {
            _SelectedInvoice = item;
        }

        /// <summary>
        /// For example, any day in a month gives that month's first day at midnight as the start
        /// date.
        /// </summary>
        private void SetFilterDate()
        {
            DateTime now = DateTime.Now;
            filters.SdcTimeFrom = new DateTime(now.Year, now.Month, 1);
        }
        /// <summary>
        /// Nothing happens without a selection. For a voucher, the amount from VoucherTotalRemain
        /// is subtracted from the selected invoice first. In a dialog, that changed invoice is
        /// returned. Outside a dialog, only a signed invoice opens its preview, and an unsigned one
        /// does nothing.
        /// </summary>
        private async Task PickInvoice()
        {

            if (_SelectedInvoice != null)
            {
                if (_SelectedInvoice.IsVoucher)
                {
                    await VoucherTotalRemain(_SelectedInvoice.InvoiceNumber);
                }

                if (mudDialogInstance is not null)
                {
                    mudDialogInstance.Close(DialogResult.Ok(_SelectedInvoice));
                }
                else if (_SelectedInvoice.SdcDateTime != null)
                {
                    ShowInvoicePreview(_SelectedInvoice);
                }

            }
        }

        private void Cancel()
        {
            // Does nothing when the page is not hosted in a dialog.
            mudDialogInstance?.Cancel();
        }

        /// <summary>
        /// Opens the preview route for the invoice's Id. A navigation exception is shown in the
        /// snackbar.
        /// </summary>
        private void ShowInvoicePreview(EsirInvoiceView invoice)
        {
            try
            {
                NavigationManager.NavigateTo($"/preview/{invoice.Id}");
            }
            catch (Exception e)
            {
                Snackbar.Add(e.Message, Severity.Error);
            }
        }
        #endregion Invoices data


        #region Other

        /// <summary>
        /// Ignores the list the select passes in and joins the names from _SelectedInvoiceTypes.
        /// For example, two selected types give "A, B", and a null selection gives null.
        /// </summary>
        private string GetMultiSelectionText(List<string> selectedValues)
        {
            return _SelectedInvoiceTypes is null ? null : string.Join(", ", _SelectedInvoiceTypes.Select(x => x.InvoiceTypeText)) ?? "";
        }


        /// <summary>
        /// Always passes in lookup mode. Otherwise it rejects a copy of a copy and a copy of a
        /// refund, shows a snackbar message for them and returns false, which stops CopyInvoice.
        /// </summary>
        public bool Validate(EsirInvoiceView item)
        {
            if (Lookup) return true;
            if (item.InvoiceType == Esir.Api.Sdc.InvoiceType.Copy || item.TransactionType == TransactionType.Refund)
            {
                Snackbar.Add("Ne možete kopirati refundiran račun ili kopiju.", Severity.Error);
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Offered for unsigned rows. It asks the API whether the request has been signed since. On
        /// success it shows the returned invoice number and reloads the list with the current
        /// filters. Any failure appears in the snackbar.
        /// </summary>
        private async Task TryUpdateInvoice(string requestId, int invoiceId)
        {
            try
            {
                var req = new CheckIsInvoiceSignedRequest() { InvoiceId = invoiceId, RequestId = requestId };
                var invoiceNumber = await ApiCalls.CheckIsInvoiceSigned(req);
                Snackbar.Add($"Uspešno isčitan račun broj {invoiceNumber}", Severity.Info);
                await GetInvoices();
            }
            catch (Exception e)
            {
                Snackbar.Add(e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// True while a print request is in flight. Render reads it for the wait cursor and for
        /// disabling the print buttons.
        /// </summary>
        private bool IsPrinting = false;

        private async Task Printinvoice(int invoiceId)
        {
            // IsPrinting disables every print button and shows the wait cursor. A failed print is
            // shown in the snackbar, and the flag is reset either way.
            IsPrinting = true;
            try
            {
                await ApiCalls.PrintInvoice(invoiceId);

                Snackbar.Add($"Račun poslat na štampu.", Severity.Info);
            }
            catch (Exception e)
            {
                Snackbar.Add(e.Message, Severity.Error);
            }
            IsPrinting = false;
            await InvokeAsync(StateHasChanged);
        }



        /// <summary>
        /// Runs only when Validate passes. It loads the items and payments of the chosen invoice
        /// before asking for confirmation, because SaveToDto builds the request from them. After
        /// confirmation it issues a Copy invoice, and success is judged only by whether the
        /// response carries a VerificationUrl.
        /// </summary>
        private async Task CopyInvoice(EsirInvoiceView invoice)
        {
            Copy = true;
            _SelectedInvoice = invoice;
            if (Validate(this._SelectedInvoice))
            {
                await GetInvoiceData();
                DialogParameters parameters = new();

                parameters.Add("ContentText", "Da li ste sigurni da želite da kopirate račun?");
                parameters.Add("ButtonText", "Kopiraj");
                parameters.Add("Color", Color.Primary);

                DialogOptions options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
                var result = await DialogService.Show<DialogComponent>("Kopiraj račun", parameters, options).Result;

                if (!result.Canceled)
                {
                    var rsp = await ApiCalls.IssueInvoice(SaveToDto(_SelectedInvoice));
                    if (rsp.VerificationUrl is not null)
                    {
                        Snackbar.Add("Uspešno izvršena fiskalizacija.", Severity.Success);
                        Copy = false;
                        await InvokeAsync(StateHasChanged);
                    }
                    else
                    {
                        Snackbar.Add("Fiskalizacija nije uspešno izvršena.", Severity.Error);
                        Copy = false;
                    }
                }

            }

        }

        /// <summary>
        /// Builds a Copy invoice that points back to the original through its number and signing
        /// time. Buyer, cashier and transaction type are taken from the original. Items and
        /// payments come from the fields that GetInvoiceData filled, so it must run after that
        /// method. A null TransactionType throws.
        /// </summary>
        private IssueInvoiceRequest SaveToDto(EsirInvoiceView invoice)
        {
            return new()
            {
                BuyerId = invoice.BuyerId,
                Cashier = invoice.Cashier,
                InvoiceType = InvoiceType.Copy,
                TransactionType = invoice.TransactionType!.Value,
                Payment = _PaymentMethods.ToArray(),
                Items = Mapper.Map(_GridItems),
                ReferentDocumentDT = Convert.ToDateTime(invoice.SdcDateTime),
                ReferentDocumentNumber = invoice.InvoiceNumber
            };
        }

        private async Task GetInvoiceData()
        {

            // The lists are emptied before the new data arrives, so the payment merge below starts
            // from an empty _PaymentMethods.
            _GridItems.Clear();
            _PaymentTypes.Clear();
            _PaymentMethods.Clear();
            _GridItems = await ApiCalls.GetInvoiceItems(_SelectedInvoice.Id);
            _PaymentTypes = await ApiCalls.GetPaymentTypesById(_SelectedInvoice.Id);

            foreach (var item in _PaymentTypes)
            {
                // A repeated payment type adds its amount to the entry already made for that type,
                // so no payment is dropped. For example, [Cash 10, Card 20, Cash 5, Check 1] give
                // Cash 15, Card 20 and Check 1.
                var same = _PaymentMethods.FirstOrDefault(x => (int)x.PaymentType == item.PaymentType);
                // A type already present adds its amount and skips the add below. A new type gets
                // its own entry.
                if (same is not null) { same.Amount += item.Amount; continue; }
                _PaymentMethods.Add(new() { Amount = item.Amount, PaymentType = (PaymentType)item.PaymentType });
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Given to the table as RowClassFunc. The returned "selected" class is styled by
        /// PageStyle.
        /// </summary>
        private string SelectedRowClassFunc(EsirInvoiceView element, int rowNumber)
        {
            // Each render pass calls this once per row. The first row that matches the selection
            // gets "selected" and its number is remembered. When that row number comes round again
            // and the row is no longer the selection, the mark is cleared and the row gets no class.
            if (selectedRowNumber == rowNumber && !element.Equals(mudTable.SelectedItem))
            {
                selectedRowNumber = -1;
                return string.Empty;
            }

            else if (mudTable.SelectedItem != null && mudTable.SelectedItem.Equals(element))
            {
                selectedRowNumber = rowNumber;
                return "selected";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Collects Normal invoices of the Sale and Refund transaction types, drops the vouchers
        /// among them and returns the input without the rest. Every invoice that is not Normal with
        /// Sale or Refund is kept, and so is every voucher. For example, [Normal Sale voucher A,
        /// Normal Sale B, Copy Sale C] gives [A, C]. Except also removes duplicate entries from the
        /// result.
        /// </summary>
        private List<EsirInvoiceView> FilterSaleForVoucher(List<EsirInvoiceView> invoices)
        {
            List<EsirInvoiceView> newList = invoices.Where(x => x.InvoiceType == InvoiceType.Normal && x.TransactionType == TransactionType.Sale).ToList();
            newList.AddRange(invoices.Where(x => x.InvoiceType == InvoiceType.Normal && x.TransactionType == TransactionType.Refund));
            if (newList.Any())
            {
                newList.RemoveAll(x => x.IsVoucher);
            }
            return invoices.Except(newList).ToList();
        }

        /// <summary>
        /// Fetches an amount for the voucher number and subtracts it in place from the selected
        /// invoice's TotalAmount. For example, 1000 minus 400 leaves 600, and that changed object
        /// is what PickInvoice then returns.
        /// </summary>
        private async Task VoucherTotalRemain(string invoiceNumber)
        {
            var amount = await ApiCalls.GetVoucherRemainingAmount(invoiceNumber);
            _SelectedInvoice.TotalAmount -= amount;
        }
    }
}
