/*
 * Renders a MudDialog whose only content is a MudText showing a bold product label, a line break
 * and the Revision parameter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Esir.Client.Pages
{
    /// <summary>
    /// MudDialog to see programm revision
    /// </summary>
    public class ShowInfo : ComponentBase
    {
        /// <summary>
        /// Revision parameter of the MudDialog
        /// </summary>
        [Parameter] public string Revision { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MudText>(2);
                dialog.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(4, "<strong>Esir+</strong> <br>\r\n            Revision: ");
                    // Revision is added as text content, so it is rendered as text rather than
                    // markup, unlike the fixed label before it.
                    text.AddContent(5, Revision);
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
