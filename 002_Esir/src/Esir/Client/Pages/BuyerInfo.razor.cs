/*
 * Renders a MudBlazor dialog that collects a buyer identification pair and an optional buyer cost
 * pair, building its UI directly with a RenderTreeBuilder. OnInitialized fills two option lists,
 * one from each of two enums through their wrappers. OnParametersSet then makes sure a model
 * exists before the first render reads it. BuildRenderTree emits the styles and a CustomDialog
 * whose body comes from BuildDialogContent and BuildFormFields, with RenderTypeOptions producing
 * the select items. Edits write straight into BuyerInfoModel. Submit returns that same object as
 * the dialog result, while Close clears half-filled pairs before cancelling.
 */
using Esir.Api;
using Esir.Api.EnumWrappers;
using Esir.Client.Components;
using Esir.Client.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Esir.Client.Pages;

public class BuyerInfo : ComponentBase
{
    /// <summary>
    /// Injected as raw markup at the start of every render; the class names here match the Class
    /// attributes given to the four fields below, each fixed at 227px wide.
    /// </summary>
    private const string DialogStyles =
      "<style>\r\n" +
      "    .mud-dialog .mud-dialog-actions {\r\n" +
      "        flex: 0 0 auto;\r\n" +
      "        display: flex;\r\n" +
      "        padding: 8px;\r\n" +
      "        align-items: center;\r\n" +
      "        justify-content: flex-end;\r\n" +
      "        border-bottom-left-radius: var(--mud-default-borderradius);\r\n" +
      "        border-bottom-right-radius: var(--mud-default-borderradius);\r\n" +
      "    }\r\n" +
      "\r\n" +
      "    .mud-dialog {\r\n" +
      "        width: 500px;\r\n" +
      "        padding: 7px;\r\n" +
      "    }\r\n" +
      "\r\n" +
      "    .buyerCost-text {\r\n" +
      "        background-color: white;\r\n" +
      "        border-radius: 5px;\r\n" +
      "        width: 227px;\r\n" +
      "    }\r\n" +
      "\r\n" +
      "    .buyerCostTypeId-text {\r\n" +
      "        background-color: white;\r\n" +
      "        border-radius: 5px;\r\n" +
      "        margin-right: 7px;\r\n" +
      "        width: 227px;\r\n" +
      "    }\r\n" +
      "\r\n" +
      "    .buyerTypeId-text {\r\n" +
      "        background-color: white;\r\n" +
      "        border-radius: 5px;\r\n" +
      "        width: 227px;\r\n" +
      "    }\r\n" +
      "\r\n" +
      "    .buyerId-text {\r\n" +
      "        background-color: white;\r\n" +
      "        border-radius: 5px;\r\n" +
      "        margin-right: 7px;\r\n" +
      "        width: 227px;\r\n" +
      "    }\r\n" +
      "\r\n" +
      "    .form-group {\r\n" +
      "        display: flex;\r\n" +
      "        flex-direction: row;\r\n" +
      "        margin-bottom: 20px;\r\n" +
      "    }\r\n" +
      "</style>\r\n";

    [Inject] private ISnackbar Snackbar { get; set; }
    /// <summary>
    /// Cascaded by the MudBlazor dialog host; Submit closes through it with a result and Close
    /// cancels through it.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    [Parameter] public EsirInvoiceView Invoice { get; set; }
    /// <summary>
    /// When true, Submit will not close the dialog until a buyer type is chosen.
    /// </summary>
    [Parameter] public bool isRefund { get; set; }
    /// <summary>
    /// Edited in place by every field binding and by Close, so a caller that passes its own
    /// instance sees those changes even after a cancel.
    /// </summary>
    [Parameter] public BuyerInfoData BuyerInfoModel { get; set; }

    /// <summary>
    /// Filled once in OnInitialized and never reassigned, so it stays non-null.
    /// </summary>
    private List<BuyerType> _BuyerTypes = new();
    private List<BuyerType> _BuyerCostCenterTypes = new();

    /// <summary>
    /// True when the identification pair is incomplete. For example, type "1" with an empty id
    /// gives true, and both filled gives false.
    /// </summary>
    private bool IsBuyerIdRequired => string.IsNullOrEmpty(BuyerInfoModel.BuyerTypeId) ||
                                      string.IsNullOrEmpty(BuyerInfoModel.BuyerId);

    private bool IsBuyerCostIdRequired => string.IsNullOrEmpty(BuyerInfoModel.BuyerCostTypeId) ||
                                          string.IsNullOrEmpty(BuyerInfoModel.BuyerCostId);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.AddMarkupContent(0, DialogStyles);
      builder.OpenElement(1, "div");
      builder.AddAttribute(2, "class", "dialog-content");
      if (_BuyerTypes != null && _BuyerCostCenterTypes != null)
      {
        builder.OpenComponent<MudText>(3);
        builder.AddAttribute(4, "Typo", Typo.h6);
        builder.AddAttribute(5, "Class", "ml-2 ");
        // Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        // they must stay stable and not be computed at runtime.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, "Podaci o kupcu")));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n        ");

        builder.OpenComponent<MudDivider>(9);
        builder.AddAttribute(10, "DividerType", DividerType.FullWidth);
        builder.AddAttribute(11, "Class", "my-2");
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n        ");

        builder.OpenComponent<CustomDialog>(13);
        builder.AddAttribute(14, "OnAddEvent", EventCallback.Factory.Create(this, Submit));
        // The add action is disabled only when both pairs are incomplete. A complete buyer pair
        // with an empty cost pair gives true && false, so the button stays enabled.
        builder.AddAttribute(15, "IsDiabled", IsBuyerIdRequired && IsBuyerCostIdRequired);
        builder.AddAttribute(16, "OnCloseEvent", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();
      }
      builder.CloseElement();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
      builder.OpenComponent<MudForm>(18);
      builder.AddAttribute(19, "ChildContent", (RenderFragment)BuildFormFields);
      builder.CloseComponent();
    }

    private void BuildFormFields(RenderTreeBuilder builder)
    {
      builder.OpenComponent<MudText>(20);
      builder.AddAttribute(21, "Style", "margin-bottom:10px");
      builder.AddAttribute(22, "ChildContent", (RenderFragment)(caption => caption.AddContent(23, "Identifikacija kupca")));
      builder.CloseComponent();
      builder.AddMarkupContent(24, "\r\n                ");

      builder.OpenElement(25, "div");
      builder.AddAttribute(26, "class", "form-group");

      builder.OpenComponent<MudSelect<string>>(27);
      builder.AddAttribute(28, "Margin", Margin.Dense);
      builder.AddAttribute(29, "Class", "buyerId-text");
      builder.AddAttribute(30, "Variant", Variant.Outlined);
      builder.AddAttribute(31, "Label", "Identifikacija kupca");
      builder.AddAttribute(32, "Value", BuyerInfoModel.BuyerTypeId);
      // The callback is created with this as receiver, so the component re-renders after each
      // change and IsDiabled is recomputed.
      builder.AddAttribute(33, "ValueChanged",
        EventCallback.Factory.Create<string>(this, value => BuyerInfoModel.BuyerTypeId = value));
      // RenderTypeOptions uses sequence numbers 35 through 40, which is why the next literal in
      // this method is 41.
      builder.AddAttribute(34, "ChildContent",
        (RenderFragment)(options => RenderTypeOptions(options, _BuyerTypes, 35)));
      builder.CloseComponent();
      builder.AddMarkupContent(41, "\r\n                    ");

      builder.OpenComponent<MudTextField<string>>(42);
      builder.AddAttribute(43, "Class", "buyerTypeId-text");
      builder.AddAttribute(44, "Margin", Margin.Dense);
      builder.AddAttribute(45, "Variant", Variant.Outlined);
      builder.AddAttribute(46, "Label", "ID kupca");
      // Immediate pushes each keystroke into the model, so the disabled state follows typing
      // rather than waiting for the field to lose focus.
      builder.AddAttribute(47, "Immediate", true);
      builder.AddAttribute(48, "Value", BuyerInfoModel.BuyerId);
      builder.AddAttribute(49, "ValueChanged",
        EventCallback.Factory.Create<string>(this, value => BuyerInfoModel.BuyerId = value));
      builder.CloseComponent();

      builder.CloseElement();
      builder.AddMarkupContent(50, "\r\n                ");

      builder.OpenComponent<MudText>(51);
      builder.AddAttribute(52, "Style", "margin-bottom:10px");
      builder.AddAttribute(53, "ChildContent", (RenderFragment)(caption => caption.AddContent(54, "Opciono polje kupca")));
      builder.CloseComponent();
      builder.AddMarkupContent(55, "\r\n                ");

      builder.OpenElement(56, "div");
      builder.AddAttribute(57, "class", "d-flex");

      builder.OpenComponent<MudSelect<string>>(58);
      builder.AddAttribute(59, "Margin", Margin.Dense);
      builder.AddAttribute(60, "Class", "buyerCostTypeId-text");
      builder.AddAttribute(61, "Variant", Variant.Outlined);
      builder.AddAttribute(62, "Label", "Tip obrasca");
      builder.AddAttribute(63, "Value", BuyerInfoModel.BuyerCostTypeId);
      builder.AddAttribute(64, "ValueChanged",
        EventCallback.Factory.Create<string>(this, value => BuyerInfoModel.BuyerCostTypeId = value));
      builder.AddAttribute(65, "ChildContent",
        (RenderFragment)(options => RenderTypeOptions(options, _BuyerCostCenterTypes, 66)));
      builder.CloseComponent();
      builder.AddMarkupContent(72, "\r\n                    ");

      builder.OpenComponent<MudTextField<string>>(73);
      builder.AddAttribute(74, "Class", "buyerCost-text");
      builder.AddAttribute(75, "Immediate", true);
      builder.AddAttribute(76, "Margin", Margin.Dense);
      builder.AddAttribute(77, "Variant", Variant.Outlined);
      builder.AddAttribute(78, "Label", "Broj");
      builder.AddAttribute(79, "Value", BuyerInfoModel.BuyerCostId);
      builder.AddAttribute(80, "ValueChanged",
        EventCallback.Factory.Create<string>(this, value => BuyerInfoModel.BuyerCostId = value));
      builder.CloseComponent();

      builder.CloseElement();
    }

    /// <summary>
    /// Writes one MudSelectItem per entry, using sequence through sequence+5. The item value is the
    /// Id as a string and the shown text is "Id: Value", so Id 3 with text "X" displays "3: X". The
    /// same numbers repeat for each loop iteration.
    /// </summary>
    private static void RenderTypeOptions(RenderTreeBuilder builder, List<BuyerType> types, int sequence)
    {
      foreach (var item in types)
      {
        builder.OpenComponent<MudSelectItem<string>>(sequence);
        builder.AddAttribute(sequence + 1, "Value", item.Id.ToString());
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text =>
        {
          text.AddContent(sequence + 3, item.Id.ToString());
          text.AddContent(sequence + 4, ": ");
          text.AddContent(sequence + 5, item.Value);
        }));
        builder.CloseComponent();
      }
    }

    /// <summary>
    /// Only the buyer type is checked for refunds; an empty buyer id still passes this test. On
    /// success the dialog closes with the model instance itself as its Ok data.
    /// </summary>
    private void Submit()
    {
      if (isRefund && string.IsNullOrEmpty(BuyerInfoModel.BuyerTypeId))
      {
        Snackbar.Add("Svaka refundacija mora imati popunjeno polje kupca!", Severity.Error);
        return;
      }

      MudDialog.Close(DialogResult.Ok(BuyerInfoModel));
    }

    /// <summary>
    /// A type chosen without its matching number is reset to null, so a cancelled dialog does not
    /// leave a half-filled pair on the shared model. A pair with a number keeps its type even on
    /// cancel.
    /// </summary>
    private void Close()
    {
      if (string.IsNullOrEmpty(BuyerInfoModel.BuyerId))
        BuyerInfoModel.BuyerTypeId = null;
      if (string.IsNullOrEmpty(BuyerInfoModel.BuyerCostId))
        BuyerInfoModel.BuyerCostTypeId = null;
      MudDialog.Cancel();
    }

    /// <summary>
    /// Runs before every render that follows a parameter update, so the null check protects the
    /// property getters and bindings that dereference BuyerInfoModel. A model created here reaches
    /// the caller only through Submit's result.
    /// </summary>
    protected override void OnParametersSet()
    {
      if (BuyerInfoModel is null)
        BuyerInfoModel = new();
    }

    /// <summary>
    /// Both lists are built here once, before the first render, so the selects have their options
    /// when they first appear.
    /// </summary>
    protected override void OnInitialized()
    {
      InitBuyerTypes();
      InitBuyerCostCenterTypes();
    }

    /// <summary>
    /// Adds one option per BuyerTypeCost value, in the order Enum.GetValues returns them. The Id
    /// and text are taken from the wrapper rather than the raw enum.
    /// </summary>
    private void InitBuyerCostCenterTypes()
    {
      foreach (BuyerTypeCost value in Enum.GetValues(typeof(BuyerTypeCost)))
      {
        var buyerType = new BuyerTypeCostEnumWrapper(value);
        _BuyerCostCenterTypes.Add(new()
        {
          Id = buyerType.BuyerTypeCostValue,
          Value = buyerType.BuyerTypeCostEnumText
        });
      }
    }

    /// <summary>
    /// Same pattern as the cost list but over BuyerTypeEnum. Its Id becomes the string stored in
    /// BuyerTypeId when an item is picked.
    /// </summary>
    private void InitBuyerTypes()
    {
      foreach (BuyerTypeEnum value in Enum.GetValues(typeof(BuyerTypeEnum)))
      {
        var buyerType = new BuyerTypeEnumWrapper(value);
        _BuyerTypes.Add(new()
        {
          Id = buyerType.BuyerTypeEnumValue,
          Value = buyerType.BuyerTypeEnumText
        });
      }
    }
}
