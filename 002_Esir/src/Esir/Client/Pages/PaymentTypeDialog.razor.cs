/*
 * A MudBlazor dialog for adding or editing an EsirPaymentType, with its render tree built by hand
 * in BuildRenderTree and its helper fragments. A null PaymentType parameter means add mode;
 * otherwise OnParametersSet copies the instance into the private _Code, _Name and _FiscalId fields
 * that the form binds two-way. The form reports its validity into success, which drives the action
 * button's disabled flag. Pressing the action runs SaveOrUpdate, which picks Save or Update by
 * PaymentType, builds the DTO in SaveToDto, calls IEsirApiCalls and closes the dialog either way,
 * as Ok(true) on success or Cancel on error.
 */
using Esir.Api;
using Sdc = Esir.Api.Sdc;
using Esir.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esir.Client.Pages
{
    public class PaymentTypeDialog: ComponentBase
    {
        /// <summary>
        /// Raw markup emitted first in the tree, so the form-group rule applies to the div that
        /// RenderFields gives the form-group class.
        /// </summary>
        private const string FormStyle = "<style>\r\n    .form-group{\r\n        justify-content: space-evenly;\r\n        row-gap: 15px;\r\n    }\r\n</style>\r\n";

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IJSRuntime jsruntime { get; set; }
        [Inject] IEsirApiCalls apiCalls { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Mirrors the MudForm's validity through IsValid/IsValidChanged; false until the form
        /// reports otherwise, so the action starts disabled.
        /// </summary>
        private bool success;
        /// <summary>
        /// Reentry guard for SaveOrUpdate; it is set once and never cleared here, since every path
        /// ends by closing the dialog.
        /// </summary>
        private bool _Saving;
        private string _Code { get; set; }
        private string _Name { get; set; }
        private int _FiscalId { get; set; }
        /// <summary>
        /// Null selects add mode and a value selects edit mode, both for the title and for the Save
        /// or Update choice.
        /// </summary>
        [Parameter] public EsirPaymentType PaymentType { get; set; }
        private MudTextField<string> _FieldOne { get; set; }
        private MudTextField<string> _FieldTwo { get; set; }
        private MudSelect<int> _FieldThree  { get; set; }
        /// <summary>
        /// Filled once by the constructor with one wrapper per Sdc.PaymentType value, and read on
        /// each render of the select items.
        /// </summary>
        private List<PaymentTypeEnumWrapper> _PaymentTypeEnumWrap { get; set; } = new List<PaymentTypeEnumWrapper>();


        public PaymentTypeDialog()
        {
            // Runs before any render, so the select already has its items on the first render.
            GetEnums();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, FormStyle);

            builder.OpenComponent<MudText>(1);
            builder.AddAttribute(2, "Typo", Typo.h6);
            builder.AddAttribute(3, "Class", "ml-2 ");
            // The title text is a nested fragment, so it re-evaluates PaymentType on each render;
            // after a successful add SaveToDto has set PaymentType, so it would read as edit mode.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
                title.AddContent(5, PaymentType == null ? "Novi način plaćanja" : "Izmeni način plaćanja")));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n");

            builder.OpenComponent<MudDivider>(7);
            builder.AddAttribute(8, "DividerType", DividerType.FullWidth);
            builder.AddAttribute(9, "Class", "my-2");
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n");

            builder.OpenComponent<CustomDialog>(11);
            builder.AddAttribute(12, "OnAddEvent", EventCallback.Factory.Create(this, SaveOrUpdate));
            builder.AddAttribute(13, "Id", (int?)null);
            builder.AddAttribute(14, "OnCloseEvent", EventCallback.Factory.Create(this, Close));
            // Passes the inverse of the form's validity, so the flag is true while any required
            // field is unfilled.
            builder.AddAttribute(15, "IsDiabled", !success);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder form)
        {
            form.OpenComponent<MudForm>(17);
            form.AddAttribute(18, "IsValid", success);
            // Created with this as receiver, so each validity change re-renders the component and
            // the new IsDiabled value reaches CustomDialog.
            form.AddAttribute(19, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            form.AddAttribute(20, "ChildContent", (RenderFragment)RenderFields);
            form.CloseComponent();
        }

        private void RenderFields(RenderTreeBuilder fields)
        {
            fields.OpenElement(21, "div");
            fields.AddAttribute(22, "class", "d-flex flex-column form-group");

            fields.OpenComponent<MudTextField<string>>(23);
            fields.AddAttribute(24, "Immediate", true);
            fields.AddAttribute(25, "Style", "width:300px;");
            fields.AddAttribute(26, "Variant", Variant.Outlined);
            fields.AddAttribute(27, "Margin", Margin.Dense);
            fields.AddAttribute(28, "RequiredError", "Unesite šifru plaćanja");
            fields.AddAttribute(29, "Required", true);
            fields.AddAttribute(30, "Label", "Šfira plaćanja");
            fields.AddAttribute(31, "Value", _Code);
            fields.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _Code = value));
            // Keeps the live field instance so Clear and Validate can call ResetAsync and
            // FocusAsync on it.
            fields.AddComponentReferenceCapture(33, component => _FieldOne = (MudTextField<string>)component);
            fields.CloseComponent();
            fields.AddMarkupContent(34, "\r\n            ");

            fields.OpenComponent<MudTextField<string>>(35);
            fields.AddAttribute(36, "Immediate", true);
            fields.AddAttribute(37, "Style", "width:300px;");
            fields.AddAttribute(38, "Variant", Variant.Outlined);
            fields.AddAttribute(39, "Margin", Margin.Dense);
            fields.AddAttribute(40, "RequiredError", "Unesite naziv plaćanja");
            fields.AddAttribute(41, "Required", true);
            fields.AddAttribute(42, "Label", "Naziv plaćanja");
            fields.AddAttribute(43, "Value", _Name);
            fields.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _Name = value));
            fields.AddComponentReferenceCapture(45, component => _FieldTwo = (MudTextField<string>)component);
            fields.CloseComponent();
            fields.AddMarkupContent(46, "\r\n            ");

            fields.OpenComponent<MudSelect<int>>(47);
            fields.AddAttribute(48, "Style", "width:300px;");
            fields.AddAttribute(49, "Variant", Variant.Outlined);
            fields.AddAttribute(50, "Margin", Margin.Dense);
            fields.AddAttribute(51, "Required", true);
            fields.AddAttribute(52, "Value", _FiscalId);
            fields.AddAttribute(53, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _FiscalId = value));
            fields.AddAttribute(54, "ChildContent", (RenderFragment)RenderPaymentTypeItems);
            // Sequence 59 follows the 55–58 used inside RenderPaymentTypeItems, keeping every
            // source location's sequence number distinct.
            fields.AddComponentReferenceCapture(59, component => _FieldThree = (MudSelect<int>)component);
            fields.CloseComponent();

            fields.CloseElement();
        }

        private void RenderPaymentTypeItems(RenderTreeBuilder items)
        {
            // Each loop pass reuses sequence numbers 55–58, because they belong to one source
            // location; the renderer diffs the items by position.
            foreach (var item in _PaymentTypeEnumWrap)
            {
                items.OpenComponent<MudSelectItem<int>>(55);
                // The option value is the enum's integer, which is what _FiscalId stores and what
                // goes to FiskalId; in add mode _FiscalId starts at 0, so the select initially
                // matches whichever item has integer 0, if one exists.
                items.AddAttribute(56, "Value", (int)item.PaymentTypeEnum.Value);
                items.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, item.PaymentTypeText)));
                items.CloseComponent();
            }
        }

        /// <summary>
        /// In edit mode this returns a copy with the passed instance's Id, so a failed update leaves
        /// the caller's object unchanged. In add mode it assigns PaymentType.
        /// </summary>
        private EsirPaymentType SaveToDto()
        {
            // Add mode builds a new instance from the edited fields and stores it in PaymentType,
            // so later checks of PaymentType see a value.
            if (PaymentType == null)
            {
                PaymentType = new EsirPaymentType
                {
                    Name = _Name,
                    PaymentId = _Code,
                    FiskalId = _FiscalId
                };
                return PaymentType;
            }
            return new EsirPaymentType { Id = PaymentType.Id, FiskalId = _FiscalId, Name = _Name, PaymentId = _Code };
        }

        void Submit() => MudDialog.Close(DialogResult.Ok(true));
        private void Close() => MudDialog.Close(DialogResult.Cancel());
        async Task Update()
        {
            try
            {
                // SaveToDto runs first, so the API receives the field values as they are at the
                // moment of the click.
                await apiCalls.UpdatePaymentType(SaveToDto());
                // Clear runs only after the API call returns without throwing; on an exception the
                // fields keep what the user typed until the dialog closes.
                Clear();
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception e)
            {
                // The exception message is appended after a line break, so the API's error text is
                // shown to the user.
                Snackbar.Add($"Greška!{Environment.NewLine}{e.Message}", Severity.Error);
                MudDialog.Close(DialogResult.Cancel());
            }
        }

        /// <summary>
        /// Async void is tolerable here only because Save and Update catch every exception, so
        /// nothing escapes the callback. Both close the dialog, so a second click while the
        /// first call is pending is ignored.
        /// </summary>
        private async void SaveOrUpdate()
        {
            // The flag is set before the first await, so a second invocation that arrives while
            // the API call is pending returns here.
            if (_Saving) return;
            _Saving = true;
            if (PaymentType == null) await Save();
            else await Update();
        }

        async Task Save()
        {
            try
            {
                await apiCalls.AddPaymentType(SaveToDto());
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch
            {
                // Unlike Update, the exception is discarded and only a fixed message is shown.
                Snackbar.Add($"Greška prilikom kreiranja novog načina plaćanja", Severity.Error);
                MudDialog.Close(DialogResult.Cancel());
            }
        }
        void Clear()
        {
            // The reset tasks are started and not awaited, so Clear returns before the text fields
            // have finished resetting.
            _FieldOne.ResetAsync();
            _FieldTwo.ResetAsync();
            _FiscalId = 0;
        }

        private void GetEnums()
        {
            // Items appear in the order Enum.GetValues returns the values, and each becomes one
            // MudSelectItem.
            foreach (Sdc.PaymentType e in Enum.GetValues(typeof(Sdc.PaymentType)))
            {
                _PaymentTypeEnumWrap.Add(new PaymentTypeEnumWrapper(e));
            }
        }
        private bool Validate()
        {
            string _Message = "";
            // Compares against string.Empty, so a null _Code or _Name, as in add mode before
            // typing, does not match; a negative _FiscalId fails.
            if (_Code == string.Empty || _Name == string.Empty || _FiscalId < 0)
            {
                _Message += $"Molim Vas popunite sva polja.";
                // Focus moves to the code field even when the empty field is the name.
                _FieldOne.FocusAsync();
                Snackbar.Add($"Greška!{Environment.NewLine}{_Message}", Severity.Error);
                return false;
            }
            return true;
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter update, so in edit mode a parent re-render overwrites any
            // unsaved edits with the instance's values.
            if (PaymentType != null)
            {
                _FiscalId = PaymentType.FiskalId;
                _Name = PaymentType.Name;
                _Code = PaymentType.PaymentId;
            }
        }
    }
}
