/*
 * Code-behind for a dialog that adds or edits a payment type record. When a PaymentType parameter
 * is given, OnParametersSet copies its values into the private _Code, _Name and _FiscalId state
 * that the form edits. Save and Update both validate that state, build the DTO through SaveToDto
 * and call the API. On success they close the dialog with Ok(true); if the call throws, they show
 * a snackbar and close with Cancel. The constructor fills _PaymentTypes with every value of the
 * PaymentType enum.
 */
using Esir.Api;
using Esir.Api.Sdc;

using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace Esir.Client.Pages;
public partial class AddUpdatePaymentType
{
    [Parameter]
    public EsirPaymentType? PaymentType { get; set; }
    [CascadingParameter] MudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private IEsirApiCalls apiCalls { get; set; } = default!;
    MudTextField<string> _FieldOne = default!;
    MudTextField<string> _FieldTwo = default!;
    MudSelect<int> _FieldThree = default!;
    [Inject]
    ISnackbar Snackbar { get; set; } = default!;
    public int? Id { get; set; }
    string _Code { get; set; } = default!;
    string _Name { get; set; } = default!;
    int _FiscalId { get; set; } = default!;
    bool success;
    List<PaymentType> _PaymentTypes { get; set; } = new List<PaymentType>();

    /// <summary>
    /// The enum list is built here, before any parameters are set, so it is the same for add and
    /// edit.
    /// </summary>
    public AddUpdatePaymentType()
    {
        GetEnums();
    }

    /// <summary>
    /// When editing, the parameter object itself is changed in place, so the caller's instance
    /// holds the new values even if the API call then fails. When adding, the new object is stored
    /// back into PaymentType.
    /// </summary>
    EsirPaymentType SaveToDto()
    {
        if (PaymentType is null)
        {
            PaymentType = new()
            {
                Name = _Name,
                PaymentId = _Code,
                FiskalId = _FiscalId,
            };
            return PaymentType;
        }
        PaymentType.FiskalId = _FiscalId;
        PaymentType.Name = _Name;
        PaymentType.PaymentId = _Code;
        return PaymentType;
    }
    void Submit() => MudDialog.Close(DialogResult.Ok(true));

    void Close() => MudDialog.Close(DialogResult.Cancel());

    /// <summary>
    /// A failed validation keeps the dialog open. A failed API call closes it with Cancel, so a
    /// retry means reopening it.
    /// </summary>
    async Task Update()
    {
        var validate = Validate();

        if (validate)
        {
            try
            {
                await apiCalls.UpdatePaymentType(SaveToDto());

                Clear();
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception e)
            {
                Snackbar.Add("Greška!" + Environment.NewLine + e.Message, Severity.Error);
                MudDialog.Close(DialogResult.Cancel());
            }
        }
    }

    async Task Save()
    {
        var validate = Validate();

        if (validate)
        {
            try
            {
                await apiCalls.AddPaymentType(SaveToDto());

                Clear();
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception e)
            {
                Snackbar.Add("Greška!" + Environment.NewLine + e.Message, Severity.Error);
                MudDialog.Close(DialogResult.Cancel());
            }

        }
    }

    /// <summary>
    /// The field resets are started but not awaited.
    /// </summary>
    void Clear()
    {
        _FieldOne.ResetAsync();
        _FieldTwo.ResetAsync();
        _FiscalId = 0;
    }

    void GetEnums()
    {
        var myEnumValues = Enum.GetValues(typeof(PaymentType));

        foreach (PaymentType _PaymentType in myEnumValues)
        {
            _PaymentTypes.Add(_PaymentType);
        }
    }

    /// <summary>
    /// Only negative fiscal ids fail, so 0 (the value Clear sets) passes. For example, code "A"
    /// with an empty name is rejected and focus moves to the first field.
    /// </summary>
    bool Validate()
    {
        var err = "";
        if (string.IsNullOrEmpty(_Code) || string.IsNullOrEmpty(_Name) || _FiscalId < 0)
        {
            err += "Molim Vas popunite sva polja.";
            _ = _FieldOne.FocusAsync();

            Snackbar.Add("Greška!" + Environment.NewLine + err, Severity.Error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// This runs again on every parameter update and overwrites any unsaved edits with the
    /// parameter's values.
    /// </summary>
    protected override void OnParametersSet()
    {
        if(PaymentType is not null)
        {
            _FiscalId = PaymentType.FiskalId;
            _Name = PaymentType.Name;
            _Code = PaymentType.PaymentId;
        }
    }
}
