using Bunit;
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Api.User;
using Esir.Client;
using Esir.Client.Components;
using Esir.Client.Models;
using Esir.Client.Pages;
using Esir.Tests.Core;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace Esir.Tests.Pages;

/// <summary>
/// The users and measurement units pages' dialogs, opened through MudBlazor's dialog service as the
/// pages open them.
/// </summary>
public class PagesADialogTests
{
    private static IRenderedComponent<MudDialogProvider> Open<T>(BunitContext context, IEsirApiCalls api, DialogParameters parameters) where T : Microsoft.AspNetCore.Components.ComponentBase
    {
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddMudServices();
        context.Services.AddSingleton(api);
        context.Services.AddSingleton(Fake<IAuthenticationService>.With(("get_AppUser", _ => new AppUser { UserName = "admin", Role = "admin" })));
        context.Render<MudPopoverProvider>();
        var provider = context.Render<MudDialogProvider>();
        provider.InvokeAsync(() => context.Services.GetRequiredService<IDialogService>().ShowAsync<T>("", parameters));
        provider.WaitForElement("input");
        return provider;
    }

    [Fact]
    public async Task AnEditedUserKeepsItsOwnRole()
    {
        await using var context = new BunitContext();
        var updated = new List<UserDTO>();
        var provider = Open<UserDialog>(context, Fake<IEsirApiCalls>.With(
            ("GetUser", _ => Task.FromResult(new UserDTO { Id = 4, Username = "pa", Name = "Pera", OperatorCode = "op", Role = "user", Active = true })),
            ("UpdateUser", a => { updated.Add((UserDTO)a[0]!); return Task.CompletedTask; })), new DialogParameters { ["Username"] = "pa" });

        await provider.InvokeAsync(() => provider.FindComponent<CustomDialog>().Instance.OnAddEvent.InvokeAsync());

        provider.WaitForAssertion(() => Assert.Equal(("pa", "user"), (updated.Single().Username, updated.Single().Role)));
    }

    [Fact]
    public async Task AMeasurementUnitIsAcceptedOnlyWithCodeAndName()
    {
        await using var context = new BunitContext();
        var created = new List<MeasurementUnitDTO>();
        var provider = Open<MeasurementUnitDialog>(context, Fake<IEsirApiCalls>.With(
            ("CreatetMeasurementUnit", a => { created.Add((MeasurementUnitDTO)a[0]!); return Task.CompletedTask; })), new DialogParameters());
        var accept = () => provider.FindAll("button").Single(b => b.TextContent.Contains("Prihvati"));

        provider.FindAll("input")[0].Input("kg");
        Assert.True(accept().HasAttribute("disabled"));
        provider.FindAll("input")[1].Input("kilogram");
        provider.WaitForAssertion(() => Assert.False(accept().HasAttribute("disabled")));
        accept().Click();

        provider.WaitForAssertion(() => Assert.Equal(("kg", "kilogram"), (created.Single().Code, created.Single().Description)));
    }

    [Fact]
    public async Task AReferenceIsNotAcceptedWithANumberOfTheWrongForm()
    {
        await using var context = new BunitContext();
        var provider = Open<AddReference>(context, Fake<IEsirApiCalls>.With(), new DialogParameters
        {
            ["RefData"] = new InvoiceReferenceData(), ["TransactionType"] = TransactionType.Refund, ["InvoiceType"] = InvoiceType.Normal
        });

        provider.FindAll("input")[0].Input("ABC-123");

        provider.WaitForAssertion(() => Assert.True(provider.FindAll("button").Single(b => b.TextContent.Contains("Prihvati")).HasAttribute("disabled")));
    }
}
