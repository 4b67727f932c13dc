/*
 * Shows a message dialog with an optional icon or image, a main button and, unless OnlySubmit is
 * true, a cancel button, and can press the main button by itself after a countdown. The
 * MudDialog's content slot builds a row from Icon, ImgPath and ContentText, and its action slot
 * builds the buttons. When Timer is nonzero, the first render starts a one-second timer; each tick
 * decrements Timer, writes the remaining seconds into InfoCounter, which is appended to the button
 * label, and requests a re-render. Once Timer reaches zero the timer is disposed and the dialog
 * closes with an Ok result through the cascaded MudDialogInstance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Components
{
    public class DialogComponent : ComponentBase, IDisposable
    {
        private const string Styles =
            "<style>\r\n" +
            "    .mud-typography-h6 {\r\n" +
            "        font-size: var(--mud-typography-h6-size);\r\n" +
            "        font-family: var(--mud-typography-h6-family);\r\n" +
            "        font-weight: var(--mud-typography-h6-weight);\r\n" +
            "        line-height: var(--mud-typography-h6-lineheight);\r\n" +
            "        letter-spacing: var(--mud-typography-h6-letterspacing);\r\n" +
            "        text-transform: var(--mud-typography-h6-text-transform);\r\n" +
            "        margin-right: 10px;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .mud-icon-button {\r\n" +
            "        flex: 0 0 auto;\r\n" +
            "        padding: 0px;\r\n" +
            "        overflow: visible;\r\n" +
            "        font-size: 1.5rem;\r\n" +
            "        text-align: center;\r\n" +
            "        transition: background-color 150ms cubic-bezier(.4,0,.2,1) 0ms;\r\n" +
            "        border-radius: 50%;\r\n" +
            "        color: var(--mud-palette-action-default);\r\n" +
            "    }\r\n" +
            "</style>\r\n";

        /// <summary>
        /// Created only on the first render and only when Timer is nonzero. The callback disposes
        /// it just before the automatic submit, and Dispose when the dialog goes away first.
        /// </summary>
        private System.Threading.Timer countdownTimer;

        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        [Parameter] public string ContentText { get; set; }
        [Parameter] public string ButtonText { get; set; }

        /// <summary>
        /// Seconds before the automatic submit, decremented by the callback so it also holds the
        /// remaining count. Zero turns the countdown off; a negative value still starts the timer,
        /// and its first tick submits at once.
        /// </summary>
        [Parameter] public int Timer { get;set; }
        [Parameter] public Color Color { get; set; }

        [Parameter] public string Icon { get; set; }
        [Parameter] public string ImgPath { get; set; }

        /// <summary>
        /// Read with .Value during render, so it must stay non-null; the default false shows the
        /// cancel button.
        /// </summary>
        [Parameter] public bool? OnlySubmit { get; set; } = false;
        /// <summary>
        /// Not a parameter; set by the timer callback, e.g. " (3s)", and null until the first tick,
        /// so the label is just ButtonText until then.
        /// </summary>
        public string InfoCounter { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenComponent<MudBlazor.MudDialog>(1);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "style", "display:flex; flex-direction:row;");
                // The icon and image checks are independent, so both can appear side by side, icon
                // first.
                if (!string.IsNullOrEmpty(Icon))
                {
                    content.OpenComponent<MudIcon>(5);
                    content.AddAttribute(6, "Style", "margin-right:10px");
                    content.AddAttribute(7, "Icon", Icon);
                    // Success binds to the Color type, not the Color parameter, so the icon always
                    // uses the success colour.
                    content.AddAttribute(8, "Color", Color.Success);
                    content.CloseComponent();
                }
                if (!string.IsNullOrEmpty(ImgPath))
                {
                    content.OpenElement(9, "img");
                    content.AddAttribute(10, "style", "margin-right: 15px;");
                    content.AddAttribute(11, "width", "30");
                    content.AddAttribute(12, "src", ImgPath);
                    content.CloseElement();
                }
                content.OpenComponent<MudText>(13);
                content.AddAttribute(14, "Style", "align-self:center;");
                content.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, ContentText)));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.AddAttribute(17, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(18);
                // Here Color is the parameter, so only the main button follows the caller's
                // colour.
                actions.AddAttribute(19, "Color", Color);
                actions.AddAttribute(20, "Variant", Variant.Filled);
                actions.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                // With ButtonText "OK" and InfoCounter " (3s)" the label reads "OK (3s)".
                actions.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, ButtonText + InfoCounter)));
                actions.CloseComponent();
                if (!OnlySubmit.Value)
                {
                    actions.OpenComponent<MudButton>(24);
                    actions.AddAttribute(25, "Style", "padding:0px !important");
                    actions.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    actions.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, "Odustani")));
                    actions.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        void Submit() => MudDialog.Close(DialogResult.Ok(true));
        void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// Covers the dialog going away before the countdown ends; disposing the timer stops
        /// further ticks from being scheduled.
        /// </summary>
        public void Dispose() => countdownTimer?.Dispose();

        protected override void OnAfterRender(bool firstRender)
        {
            // This is checked on every render but the timer is created only on the first one, so
            // the re-renders caused by each tick's StateHasChanged never start another timer.
            if (Timer != 0)
            {
                if (firstRender)
                {
                    TimerCallback timerCallback = new(DateTimeCallback);
                    // Both the first delay and the period are one second.
                    countdownTimer = new System.Threading.Timer(timerCallback, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. With Timer 3, the ticks at 1, 2 and 3 seconds show "
        /// (3s)", " (2s)", " (1s)" and leave Timer at 0; the tick at 4 seconds submits.
        /// </summary>
        private void DateTimeCallback(object state)
        {
            if (Timer > 0)
            {
                // The post-decrement puts the value from before the decrement into the label.
                InfoCounter = " (" + Timer-- + "s)";
                StateHasChanged();
            }
            else
            {
                // Disposed before Submit so the timer stops scheduling ticks before the dialog
                // closes.
                countdownTimer?.Dispose();
                Submit();
            }
        }
    }
}
