using System;
using System.Threading.Tasks;
using Esir.Api;
using Esir.Api.User;
using Esir.Client.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;


namespace Esir.Client.Pages
{
    /// <summary>
    /// Represents a user dialog component that allows users to add or update user information.
    /// </summary>
    [Authorize]
    public class UserDialog : ComponentBase
    {
        /// <summary>
        /// Gets or sets the Snackbar instance used for displaying notifications.
        /// </summary>
        [Inject] private ISnackbar Snackbar { get; set; }

        /// <summary>
        /// Gets or sets the authentication service.
        /// </summary>
        [Inject] private IAuthenticationService AuthService { get; set; }

        /// <summary>
        /// Gets or sets the JavaScript runtime.
        /// </summary>
        [Inject] private IJSRuntime jsruntime { get; set; }

        /// <summary>
        /// Gets or sets the API calls.
        /// </summary>
        [Inject] private IEsirApiCalls apiCalls { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user form is valid.
        /// </summary>
        private bool success;

        /// <summary>
        /// Gets or sets the user DTO.
        /// </summary>
        private UserDTO user;

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        [Parameter] public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [Parameter] public string Username { get; set; }

        /// <summary>
        /// Gets or sets the Mud dialog instance.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Represents the form component for user dialog.
        /// </summary>
        private MudForm form;

        /// <summary>
        /// Renders the dialog title, divider and the user form.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialog-content");
            // The body renders only once a user object exists. If GetUser returns null, only the
            // empty wrapper div is shown.
            if (user != null)
            {
                builder.OpenComponent<MudText>(2);
                builder.AddAttribute(3, "Typo", Typo.h6);
                builder.AddAttribute(4, "Class", "ml-2 ");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(title =>
                    title.AddContent(6, Username == null ? "Novi korisnik" : "Izmena korisnika")));
                builder.CloseComponent();

                builder.OpenComponent<MudDivider>(7);
                builder.AddAttribute(8, "DividerType", DividerType.FullWidth);
                builder.AddAttribute(9, "Class", "my-2");
                builder.CloseComponent();

                builder.OpenComponent<CustomDialog>(10);
                builder.AddAttribute(11, "OnAddEvent", EventCallback.Factory.Create(this, new Action(AddOrUpdateUser)));
                builder.AddAttribute(12, "Id", Id);
                builder.AddAttribute(13, "OnCloseEvent", EventCallback.Factory.Create(this, new Action(Close)));
                builder.AddAttribute(14, "Username", Username);
                // The add button stays disabled until the form reports itself valid. It starts
                // disabled because success starts false.
                builder.AddAttribute(15, "IsDiabled", !success);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildForm);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the form that tracks validity of the user fields.
        /// </summary>
        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "IsValid", success);
            builder.AddAttribute(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildFields);
            // The reference capture has to come after all the attributes, because Blazor accepts
            // attributes only right after the component is opened.
            builder.AddComponentReferenceCapture(4, reference => form = (MudForm)reference);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the user input fields.
        /// </summary>
        private void BuildFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex; flex-direction: column; justify-content: space-evenly; row-gap: 15px; ");

            AddTextField(builder, 2, "Korisničko ime", "Korisničko ime je neophodno!", true, InputType.Text,
                user.Username, value => user.Username = value);
            // A password is required only when creating a user. When editing, the field may be
            // left empty.
            AddTextField(builder, 3, "Lozinka", "Lozinka je neophodna!", Username == null, InputType.Password,
                user.Password, value => user.Password = value);
            AddTextField(builder, 4, "Ime i prezime", "Ime i prezime je neophodno!", true, InputType.Text,
                user.Name, value => user.Name = value);
            AddTextField(builder, 5, "Kod operatera", "Kod operatera je neophodan!", true, InputType.Text,
                user.OperatorCode, value => user.OperatorCode = value);

            builder.OpenComponent<MudCheckBox<bool>>(6);
            builder.AddAttribute(7, "Label", "Aktivan");
            builder.AddAttribute(8, "Class", "mud-checkbox");
            builder.AddAttribute(9, "Color", Color.Primary);
            builder.AddAttribute(10, "Value", user.Active);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => user.Active = value));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders an outlined, dense text field bound to a user property.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string requiredError,
            bool required, InputType inputType, string value, Action<string> valueChanged)
        {
            // A region gives each field its own sequence numbering, so the helper's fixed numbers
            // 0 to 10 do not clash between the four calls.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "Variant", Variant.Outlined);
            builder.AddAttribute(2, "Margin", Margin.Dense);
            builder.AddAttribute(3, "InputType", inputType);
            builder.AddAttribute(4, "Style", "width:300px;");
            builder.AddAttribute(5, "Immediate", true);
            builder.AddAttribute(6, "Label", label);
            builder.AddAttribute(7, "RequiredError", requiredError);
            builder.AddAttribute(8, "Required", required);
            builder.AddAttribute(9, "Value", value);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Closes the user dialog.
        /// </summary>
        private void Close()
        {
            MudDialog.Close(DialogResult.Cancel());
        }

        /// <summary>
        /// Initializes the UserDialog component asynchronously.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // This is set before any await, so the first render already shows an empty form.
                // For an existing user that form is replaced once GetUser returns. If GetUser
                // throws, the empty object stays in place.
                user = new Api.User.UserDTO();


                // A null Username means a new user. The title, the required password and the
                // choice between register and update are all keyed on this parameter, not on the
                // loaded user's own name.
                if (Username != null)
                {
                    user = await apiCalls.GetUser(Username);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }
        

        /// <summary>
        /// Adds or updates the user.
        /// </summary>
        private async void AddOrUpdateUser()
        {
            // Because this method is async void, the catch block is the only place its failures
            // can be handled.
            try
            {
                if (Username == null)
                {
                    // Only these five fields are copied into the registration, so no role is sent
                    // for a new user.
                    await AuthService.Register(new User()
                    {
                        Name = user.Name,
                        OperatorCode = user.OperatorCode,
                        Active = user.Active,
                        Password = user.Password,
                        Username = user.Username,
                    });
                }
                else
                {
                    // The update sends the role GetUser returned for the edited user.
                    await apiCalls.UpdateUser(user);
                }

                // The dialog closes with Ok(true) only when the register or update call completes
                // without throwing. On a failure it stays open with a notification. Close returns
                // Cancel, which lets the caller tell the two apart.
                MudDialog.Close(DialogResult.Ok(true));

            }
            catch (Exception e)
            {
                Snackbar.Add(e.Message, Severity.Error);
            }

        }

    }
}
