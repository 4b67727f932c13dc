/*
 * Renders a MudBlazor outlined text field labelled "Search" that shows the bound Value and has a
 * primary-coloured search icon at its end. Clicking the icon runs the Search action supplied by
 * the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Components;

public class LookupComponent<TItem> : ComponentBase
{
    [Parameter]
    public Action? Search { get; set; }

    [Parameter]
    public TItem? Value { get; set; }

    /// <summary>
    /// The sequence numbers 0 to 7 are constant so that Blazor's diffing can match each attribute
    /// across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudTextField<TItem>>(0);
        // With this component as the receiver, Blazor re-renders it after the click handler runs.
        // The mouse event arguments are dropped because Search takes none.
        __builder.AddAttribute(1, "OnAdornmentClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, Search)));
        __builder.AddAttribute(2, "Label", "Search");
        __builder.AddAttribute(3, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(Variant.Outlined));
        // Value flows one way only: no ValueChanged is bound, so text typed into the field is
        // never written back to Value.
        __builder.AddAttribute(4, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TItem>(this.Value));
        __builder.AddAttribute(5, "Adornment", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Adornment>(Adornment.End));
        __builder.AddAttribute(6, "AdornmentIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(MudBlazor.Icons.Material.Filled.Search));
        __builder.AddAttribute(7, "AdornmentColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
        __builder.CloseComponent();
    }
}
