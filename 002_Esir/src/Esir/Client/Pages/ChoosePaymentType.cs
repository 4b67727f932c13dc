/*
 * A Blazor dialog that splits an invoice amount across the available payment types and writes the
 * result into the caller's payment list. On start it copies Total into TotalCopy and loads the
 * payment types. Each type is shown as a numeric field plus a button. Every edit recomputes Total
 * as TotalCopy minus the sum of the entered values. Submit turns the non-null values into
 * SignInvoicePayment entries and closes the dialog with Ok, while Cancel closes it without
 * touching the list.
 */
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using static MudBlazor.Icons;

namespace Esir.Client.Pages
{
    public class ChoosePaymentType : ComponentBase
    {
        private const string PageStyle = @"<style>

    .numeric-input-right input {
        text-align: right;
    }

    .icon-total {
        border-radius: 50% !important;
        justify-content: center;
        align-items: center;
        width: 30px;
        height: 30px;
        float: right;
        cursor: pointer;
        margin-left: 15px;
        margin-top: 10px;
        margin-right: 10px;
    }

    .total {
        font-size: 30px;
    }

    .num-input {
        margin: 14px;
        font-size: 25px;
        margin-left: 10px;
    }

    .num-container {
        margin-top: 5px;
    }

    .mud-input-control {
        flex: 0;
    }
</style>";

        /// <summary>
        /// Filled in place by SetPayments on submit, so the caller reads the chosen payments
        /// through the same list instance it passed in.
        /// </summary>
        [Parameter]
        public List<SignInvoicePayment> PaymentMethods { get; set; }

        /// <summary>
        /// Snapshot of the amount to pay, taken in OnInitializedAsync; every recomputation of Total
        /// subtracts from this, not from the current Total.
        /// </summary>
        public decimal TotalCopy;


        /// <summary>
        /// After initialization this holds the amount still unassigned, shown beside "Ukupno:". It
        /// goes negative when the entered values exceed TotalCopy.
        /// </summary>
        [Parameter]
        public decimal Total { get; set; }

        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        [Inject]
        private IEsirApiCalls ApiCalls { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        /// <summary>
        /// Stays null until the API call in OnInitializedAsync returns. Each entry's Value is the
        /// amount typed for that type, with null meaning the row is empty.
        /// </summary>
        public List<EsirPaymentType> AvailablePaymentTypes { get; set; }

        [Parameter]
        public bool UsingVoucher { get; set; }

        [Parameter]
        public bool IsVoucherPurchase { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PageStyle);
            // The first render runs while OnInitializedAsync is still awaiting the API, so only
            // the style block is emitted until the list arrives.
            if (AvailablePaymentTypes == null)
            {
                return;
            }

            builder.OpenComponent<MudText>(1);
            builder.AddAttribute(2, "Typo", Typo.h6);
            builder.AddAttribute(3, "Class", "m-2");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(5, "Odaberi način plaćanja")));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(6);
            builder.AddAttribute(7, "DividerType", DividerType.FullWidth);
            builder.CloseComponent();

            // The custom dialog's add and close events are wired to Submit and Cancel, and the
            // form is built lazily through BuildDialogContent.
            builder.OpenComponent<CustomDialog>(8);
            builder.AddAttribute(9, "OnAddEvent", EventCallback.Factory.Create(this, (Action)Submit));
            builder.AddAttribute(10, "OnCloseEvent", EventCallback.Factory.Create(this, (Action)Cancel));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildDialogContent);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFormContent);
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-between");

            builder.OpenComponent<MudText>(2);
            builder.AddAttribute(3, "Style", "font-size:30px;");
            builder.AddAttribute(4, "Color", Color.Primary);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddContent(6, "Ukupno:")));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(7);
            builder.AddAttribute(8, "Class", "total text-right");
            builder.AddAttribute(9, "Color", Color.Primary);
            // Displays the remaining amount, not the original one, so it drops to 0.00 once the
            // rows cover TotalCopy.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(amount => amount.AddContent(11, Total.ToString("N2"))));
            builder.CloseComponent();

            builder.CloseElement();

            if (AvailablePaymentTypes == null)
            {
                return;
            }

            foreach (var item in AvailablePaymentTypes)
            {
                // When IsVoucherPurchase is set, the row whose FiskalId is 5 gets both its field
                // and its fill button disabled.
                bool locked = IsVoucherPurchase && item.FiskalId == 5;

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "d-flex flex-grow-0 num-container ");

                builder.OpenComponent<MudNumericField<decimal?>>(14);
                builder.AddAttribute(15, "ErrorText", "Nevalidan unos");
                builder.AddAttribute(16, "tabindex", item.Id);
                builder.AddAttribute(17, "Style", " width:300px; font-size:25px; margin-left: 10px");
                builder.AddAttribute(18, "Class", "numeric-input-right");
                // The field is bound one way to the entry's Value; changes come back only through
                // Calculate, which updates the entry and Total.
                builder.AddAttribute(19, "Value", item.Value);
                builder.AddAttribute(20, "Disabled", locked);
                // Clearing the field arrives as null and is stored as null, so the row counts as
                // left empty again.
                builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Calculate(value, item.Id)));
                builder.AddAttribute(22, "Immediate", true);
                builder.AddAttribute(23, "Margin", Margin.Dense);
                builder.AddAttribute(24, "Variant", Variant.Outlined);
                builder.AddAttribute(25, "HideSpinButtons", true);
                builder.AddAttribute(26, "Placeholder", "00.0");
                builder.AddAttribute(27, "Label", item.Name);
                builder.CloseComponent();

                builder.OpenComponent<MudIconButton>(28);
                builder.AddAttribute(29, "Icon", Icons.Material.Filled.KeyboardBackspace);
                builder.AddAttribute(30, "Class", "icon-total");
                builder.AddAttribute(31, "Variant", Variant.Filled);
                // The button puts the whole unassigned amount into this row; see ChangeTotal.
                builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeTotal(item.Id)));
                builder.AddAttribute(33, "Disabled", locked);
                builder.AddAttribute(34, "Size", Size.Small);
                builder.CloseComponent();

                builder.CloseElement();
            }
        }

        protected async override Task OnInitializedAsync()
        {
            // The snapshot must be taken before anything changes Total, because all later
            // arithmetic is relative to it.
            TotalCopy = Total;
            AvailablePaymentTypes = await ApiCalls.GetAllPaymentTypes();

            if (UsingVoucher)
            {
                // With UsingVoucher, the FiskalId 5 row is prefilled with the full amount. Total
                // then becomes TotalCopy minus the sum of all values, which is 0 if no other row
                // has a value.
                var v = AvailablePaymentTypes.Where(p => p.FiskalId == 5).FirstOrDefault();
                if (v != null)
                {
                    
                    v.Value = Total;
                    Total = TotalCopy - PaymentsSum();
                }


            }




        }

        /// <summary>
        /// When at least one row has a value, each non-null value becomes a payment, including an
        /// explicit 0, with FiskalId cast straight to PaymentType. When every row is null, one Cash
        /// payment of Total is used, which then equals TotalCopy. An empty type list leaves
        /// PaymentMethods empty.
        /// </summary>
        private void SetPayments()
        {
            PaymentMethods.Clear();

            if (AvailablePaymentTypes.Count > 0)
            {
                foreach (var paymentType in AvailablePaymentTypes)
                {
                    if (paymentType.Value != null)
                    {
                        // Check if the value is not null before assigning it to Amount
                        PaymentMethods.Add(new SignInvoicePayment { Amount = paymentType.Value.Value, PaymentType = (PaymentType)paymentType.FiskalId });
                    }
                }
                if (!PaymentMethods.Any())
                {
                    PaymentMethods.Add(new SignInvoicePayment { Amount = Total, PaymentType = PaymentType.Cash });
                }
            }

        }

        private void Submit()
        {
            // The payments are written before the dialog closes, so the caller sees the filled
            // list as soon as it gets the Ok result.
            SetPayments();
            MudDialog.Close(DialogResult.Ok(true));
        }

        /// <summary>
        /// Gives this row whatever is still unassigned. An empty or zero row takes Total and Total
        /// becomes 0. A row already equal to TotalCopy is left as is. Any other row adds Total to
        /// its value: with TotalCopy 100, this row at 30 and another at 20, Total is 50, so this
        /// row becomes 80 and Total becomes 0.
        /// </summary>
        private void ChangeTotal(int paymentTypeId)
        {
               

            decimal newTotal = Total;
            var p = AvailablePaymentTypes.FirstOrDefault(payment => payment.Id == paymentTypeId);

            if (p.Value == null || p.Value == 0)
            {
                p.Value = newTotal;
                Total = newTotal - (decimal)p.Value;
 
               
            }else if (p.Value == TotalCopy)
            {
                return;
            }
            else 
            { 
            
                p.Value = newTotal + p.Value;
                newTotal = 0;
                Total = newTotal;
            }
        }

        /// <summary>
        /// Enumerable.Sum over nullable decimals skips nulls and yields 0 for an empty or all-null
        /// list, so the cast back to decimal is never on null.
        /// </summary>
        private decimal PaymentsSum()
        {
            return (decimal)AvailablePaymentTypes.Sum(x => x.Value);
        }

        private void Calculate(decimal? value, int paymentId)
        {
            // Stores the new value, or null when cleared, on the entry with this Id. Total is then
            // rederived from all rows, e.g. TotalCopy 100 with rows 40 and 25 gives 35.
            AvailablePaymentTypes.Where(p => p.Id == paymentId).FirstOrDefault().Value = value;
                
            Total = TotalCopy - PaymentsSum();
            StateHasChanged();
        }

        /// <summary>
        /// Closes with a cancel result and never calls SetPayments, so PaymentMethods keeps its
        /// previous contents.
        /// </summary>
        void Cancel() => MudDialog.Close(DialogResult.Cancel());
    }
}
