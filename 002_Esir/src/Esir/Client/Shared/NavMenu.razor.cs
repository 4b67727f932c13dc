/*
 * Renders the drawer's navigation menu: two top-level links for invoices, then collapsible groups
 * for settings, code lists and reports, separated by dividers. Three static helpers each wrap one
 * MudBlazor element in its own render region, so a caller passes a single sequence number while
 * the helpers reuse the same inner numbering. The code-list group adds a users link only when the
 * signed-in user's role is "admin".
 */
using Esir.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Esir.Client.Shared;

public class NavMenu : ComponentBase
{
    [Parameter]
    public bool SideBarOpen { get; set; }

    [Inject]
    private IEsirApiCalls ApiCalls { get; set; }

    [Inject]
    private IAuthenticationService AuthService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Keeps link text in the drawer text colour on hover instead of the default link hover
        // colour.
        builder.AddMarkupContent(0, "<style>\r\n    a:hover {\r\n        color: var(--mud-palette-drawer-text);\r\n    }\r\n</style>\r\n");
        builder.OpenComponent<MudNavMenu>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildMenuContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Outer sequence numbers 0–7 are fixed per position, so the diff can match each link, group
    /// and divider across renders. Each group lambda is a separate RenderFragment, so its numbering
    /// starts again at 0.
    /// </summary>
    private void BuildMenuContent(RenderTreeBuilder builder)
    {
        AddNavLink(builder, 0, "/issueInvoice", Icons.Material.Filled.Receipt, "Novi račun");
        AddNavLink(builder, 1, "/invoices", Icons.Material.Filled.ReceiptLong, "Pregled računa");
        AddDivider(builder, 2);

        AddNavGroup(builder, 3, "Podešavanja", Icons.Material.Filled.SettingsSuggest, group =>
        {
            AddNavLink(group, 0, "/settings", Icons.Material.Filled.Settings, "Opšta podešavanja");
            AddNavLink(group, 1, "/printers", Icons.Material.Filled.Print, "Podešavanja POS štampača");
        });
        AddDivider(builder, 4);

        AddNavGroup(builder, 5, "Šifarnici", Icons.Material.Filled.ViewList, group =>
        {
            AddNavLink(group, 0, "/items", Icons.Material.Filled.Article, "Artikli");
            AddNavLink(group, 1, "/taxes", Icons.Material.Filled.DataExploration, "Poreske grupe");
            AddNavLink(group, 2, "/paymentTypes", Icons.Material.Filled.Payments, "Načini plaćanja");
            AddNavLink(group, 3, "/measurmentUnit", Icons.Material.Filled.DensitySmall, "Merne jedinice");
            // This is an exact, case-sensitive match, so any other role, including a differently
            // cased "Admin", leaves out the link and sequence 4. AppUser is read without a null
            // check; MainLayout builds the drawer only after confirming AppUser is not null.
            if (AuthService.AppUser.Role == "admin")
                AddNavLink(group, 4, "/users", Icons.Material.Filled.People, "Korisnici");
        });

        AddNavGroup(builder, 6, "Izveštaji", Icons.Material.Filled.Newspaper, group =>
        {
            AddNavLink(group, 0, "/DailyReport", Icons.Material.Filled.Newspaper, "Dnevni izveštaj");
            AddNavLink(group, 1, "/PeriodicalReport", Icons.Material.Filled.Newspaper, "Periodični izveštaj");
            AddNavLink(group, 2, "/CashierReport", Icons.Material.Filled.Newspaper, "Izveštaj po kasirima");
            AddNavLink(group, 3, "/ItemsReport", Icons.Material.Filled.Newspaper, "Izveštaj prodatih artikala");
            AddNavLink(group, 4, "/SaleOverviewReport", Icons.Material.Filled.Newspaper, "Eksport prodatih artikala");
        });
        AddDivider(builder, 7);
    }

    private static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, string icon, string text)
    {
        // The region scopes the inner sequence numbers 0–4, so many links in one parent can share
        // them without clashing. Only the outer sequence has to differ between calls.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNavLink>(0);
        builder.AddAttribute(1, "Href", href);
        builder.AddAttribute(2, "Icon", icon);
        // AddContent with a string renders it as encoded text, not markup.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddNavGroup(RenderTreeBuilder builder, int sequence, string title, string icon, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNavGroup>(0);
        builder.AddAttribute(1, "Title", title);
        // Every group is rendered collapsed at first.
        builder.AddAttribute(2, "Expanded", false);
        builder.AddAttribute(3, "Icon", icon);
        // The caller's fragment runs inside the group's own frame, which is why its links number
        // from 0.
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddDivider(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDivider>(0);
        // The my-2 class adds vertical margin above and below each divider.
        builder.AddAttribute(1, "Class", "my-2");
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
