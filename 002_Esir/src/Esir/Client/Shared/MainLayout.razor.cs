/*
 * Builds the app's top-level layout in code. It first registers MudBlazor's theme, popover, dialog
 * and snackbar providers. Once the authentication service reports a signed-in user, it renders an
 * app bar, a sidebar drawer holding the NavMenu, and the routed page body. The drawer's open state
 * lives in one field: the app bar toggle and the drawer itself both write it, and it is passed to
 * NavMenu.
 */
using Esir.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Esir.Client.Shared;

[Authorize]
public class MainLayout : LayoutComponentBase
{
    [Inject]
    private IAuthenticationService AuthService { get; set; }

    /// <summary>
    /// Starts true, so the drawer is open on first render. ToggleSidebar and the drawer's
    /// OpenChanged callback both write this field.
    /// </summary>
    private bool _SidebarOpen = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    a:hover {\r\n        color: var(--mud-palette-drawer-text);\r\n    }\r\n</style>\r\n");
        // Elements with the class "print", including the drawer below, are hidden when the page is
        // printed, so the drawer does not appear on paper.
        builder.AddMarkupContent(1, "<style type=\"text/css\" media=\"print\">@media print {\r\n        .print {\r\n            display: none;\r\n        }\r\n    }\r\n</style>\r\n");
        builder.OpenComponent<MudThemeProvider>(2);
        builder.CloseComponent();
        builder.OpenComponent<MudPopoverProvider>(7);
        builder.CloseComponent();
        // MudBlazor popovers (selects, pickers, menus), dialogs and snackbars are shown through
        // these providers, so pages under this layout depend on them being here.
        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(4);
        builder.CloseComponent();
        builder.OpenComponent<MudLayout>(5);
        // Passing a method group means the inner content is rebuilt on each render of this
        // component, picking up the current _SidebarOpen and AppUser values.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildLayoutContent);
        builder.CloseComponent();
    }

    private void BuildLayoutContent(RenderTreeBuilder builder)
    {
        // With no signed-in user the MudLayout stays empty: no app bar, drawer or page Body is
        // rendered, only the providers above.
        if (AuthService.AppUser == null)
            return;

        builder.OpenComponent<AppBar>(0);
        // Using this as the callback's receiver makes the layout re-render after the app bar
        // raises it, so the flipped _SidebarOpen reaches the drawer and NavMenu.
        builder.AddAttribute(1, "OnSidebarToggled", EventCallback.Factory.Create(this, ToggleSidebar));
        builder.CloseComponent();

        builder.OpenComponent<MudDrawer>(2);
        builder.AddAttribute(3, "Class", "esir-appbar-band print");
        builder.AddAttribute(4, "Breakpoint", Breakpoint.Lg);
        builder.AddAttribute(5, "Elevation", 1);
        builder.AddAttribute(6, "Style", "height:100%");
        builder.AddAttribute(7, "Open", _SidebarOpen);
        // When the drawer changes its own open state, it reports it here, keeping _SidebarOpen in
        // step so the next toggle flips from the drawer's real state.
        builder.AddAttribute(8, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => _SidebarOpen = open));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildDrawerContent);
        builder.CloseComponent();

        builder.OpenComponent<MudMainContent>(10);
        builder.AddAttribute(11, "Class", "pt-40 px-5");
        // Body is the routed page's content, placed inside the padded main area.
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, Body)));
        builder.CloseComponent();
    }

    private void BuildDrawerContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDrawerHeader>(0);
        builder.AddAttribute(1, "Style", "margin-top: 37px; align-self: center; ");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudNavLink>(3);
            header.AddAttribute(4, "Style", "--mud-palette-action-default-hover: transparent;");
            // The logo in the drawer header links to the invoice-issuing page, the same target as
            // the first menu entry.
            header.AddAttribute(5, "Href", "/issueInvoice");
            header.AddAttribute(6, "ChildContent", (RenderFragment)(link =>
                link.AddMarkupContent(7, "<img src=\"/images/esir_icon.svg\" alt=\"ESIR+\" width=\"50\" height=\"50\">")));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDrawerContainer>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<NavMenu>(10);
            // NavMenu gets a copy of the current drawer state as a parameter, refreshed each time
            // this layout re-renders.
            container.AddAttribute(11, "SideBarOpen", _SidebarOpen);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void ToggleSidebar()
    {   
        _SidebarOpen = !_SidebarOpen;   
    }

}
