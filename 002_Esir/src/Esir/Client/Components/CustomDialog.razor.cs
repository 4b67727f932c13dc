/*
 * Wraps caller-supplied content in a MudBlazor dialog with a fixed pair of action buttons,
 * building the render tree in code. Each render first emits an inline style block that removes
 * MudBlazor's default dialog padding, then a wrapper div holding the MudDialog. The content slot
 * shows ChildContent above a full-width divider, and the actions slot holds the "Prihvati" and
 * "Odustani" buttons. Neither button touches the cascaded dialog instance; they only invoke
 * OnAddEvent and OnCloseEvent, so saving or closing is done by the handlers the parent passes in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Components
{
    public class CustomDialog : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup rather than scoped CSS, so while this component is rendered these
        /// rules apply to every element on the page with these MudBlazor class names, other dialogs
        /// included.
        /// </summary>
        private const string Styles =
            "<style>\r\n" +
            "    .mud-dialog .mud-dialog-title {\r\n" +
            "        padding: 0 !important;\r\n" +
            "    }\r\n" +
            "    .mud-dialog-content {\r\n" +
            "        padding: 0px !important;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .dialog-content {\r\n" +
            "        padding: 7px;\r\n" +
            "    }\r\n" +
            "    .mud-dialog .mud-dialog-actions {\r\n" +
            "        flex: 0 0 auto;\r\n" +
            "        display: flex;\r\n" +
            "        padding: 5px !important;\r\n" +
            "        align-items: center;\r\n" +
            "        justify-content: flex-end;\r\n" +
            "        border-bottom-left-radius: var(--mud-default-borderradius);\r\n" +
            "        border-bottom-right-radius: var(--mud-default-borderradius);\r\n" +
            "    }\r\n" +
            "    .mud-form{\r\n" +
            "        padding:5px !important;\r\n" +
            "    }\r\n" +
            "</style>\r\n";

        /// <summary>
        /// Supplied as a cascading value by MudBlazor when the component is opened as a dialog.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public EventCallback OnAddEvent { get; set; }
        [Parameter] public EventCallback OnCloseEvent { get; set; }

        [Parameter] public int? Id { get; set; }

        [Parameter] public string Username { get; set; }

        /// <summary>
        /// Passed to the accept button's Disabled attribute on each render; the cancel button has
        /// no such switch and stays clickable.
        /// </summary>
        [Parameter] public bool IsDiabled { get; set; } = false;

        /// <summary>
        /// The sequence numbers are fixed literals so Blazor's diff can match frames between
        /// renders; computed or reordered numbers would make it rebuild elements needlessly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "dialog-content");
            builder.OpenComponent<MudBlazor.MudDialog>(3);
            // The lambda runs when MudDialog renders its content slot, so it reads ChildContent as
            // it is at that moment.
            builder.AddAttribute(4, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "mud-dialog-content");
                content.AddContent(7, ChildContent);
                content.CloseElement();
                content.AddMarkupContent(8, "\r\n            ");
                content.OpenComponent<MudDivider>(9);
                content.AddAttribute(10, "DividerType", DividerType.FullWidth);
                content.AddAttribute(11, "Class", "my-2");
                content.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenElement(13, "div");
                actions.AddAttribute(14, "style", "display:flex; flex-direction: column; ");
                actions.OpenElement(15, "div");
                actions.AddAttribute(16, "style", "display:flex; justify-content:flex-end;");

                actions.OpenComponent<MudButton>(17);
                actions.AddAttribute(18, "Variant", Variant.Filled);
                actions.AddAttribute(19, "Color", Color.Primary);
                actions.AddAttribute(20, "Disabled", IsDiabled);
                actions.AddAttribute(21, "Style", "width:80px");
                // An EventCallback created with this as receiver re-renders this component once
                // the awaited handler finishes, so a changed IsDiabled shows up.
                actions.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async _ => await AddOrUpdate()));
                actions.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, "Prihvati")));
                actions.CloseComponent();
                actions.AddMarkupContent(25, "\r\n                    ");

                actions.OpenComponent<MudButton>(26);
                actions.AddAttribute(27, "Class", "ml-3");
                actions.AddAttribute(28, "Variant", Variant.Filled);
                actions.AddAttribute(29, "Color", Color.Primary);
                actions.AddAttribute(30, "Style", "width:80px");
                // Close is passed as a method group and matches the parameterless Func<Task>
                // overload, so the mouse arguments are dropped.
                actions.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, "Odustani")));
                actions.CloseComponent();

                actions.CloseElement();
                actions.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        void Submit() => MudDialog.Close(DialogResult.Ok(true));
        void Cancel() => MudDialog.Cancel();

        private async Task AddOrUpdate()
        {
            // When the parent binds no handler, invoking the default EventCallback completes
            // without doing anything.
            await OnAddEvent.InvokeAsync();
        }

        private async Task Close()
        {
            await OnCloseEvent.InvokeAsync();
        }
    }
}
