using Esir.Core;
using Esir.Tests.Server;
using Microsoft.Extensions.DependencyInjection;

namespace Esir.Tests.Issuing;

/// <summary>
/// The server, with its own data, pointed at a signing device stand-in of its own whose PIN is
/// entered. Nothing listens on the printing port, so printing fails and the invoices stand.
/// </summary>
public class IssuingFixture : IAsyncLifetime
{
    public SdcStandIn Sdc { get; } = new();
    public EsirServerFactory Server { get; } = new();
    public IEsirRequestProcessor Processor => Server.Services.GetRequiredService<IEsirRequestProcessor>();

    public async Task InitializeAsync()
    {
        var settings = Processor.GetSettings();
        settings.SdcServiceHost = "localhost";
        settings.SdcServicePort = Sdc.Port;
        settings.PrintingServicePort = SdcStandIn.FreePort();
        await Processor.UpdateSettingsAsync(settings);
        Assert.Equal("\"0100\"", await Processor.VerifyPin("1234"));
    }

    public async Task DisposeAsync()
    {
        await Server.DisposeAsync();
        await Sdc.DisposeAsync();
    }
}
