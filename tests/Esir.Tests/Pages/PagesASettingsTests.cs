using Esir.Api;
using Esir.Core;
using Esir.Tests.Core;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog.Core;
using Serilog.Events;

namespace Esir.Tests.Pages;

/// <summary>
/// Saving on the settings page: the stored log level applies to the running server at once.
/// </summary>
public class PagesASettingsTests
{
    [Fact]
    public async Task ASavedLogLevelAppliesAtOnceAndAnEmptyDeviceHostIsRefused()
    {
        var levelSwitch = new LoggingLevelSwitch();
        var logging = new EsirLoggingControllerService();
        logging.SetLoggingLevelSwitch(levelSwitch);
        var saved = new List<object?>();
        var processor = new EsirRequestProcessor(NullLogger<EsirRequestProcessor>.Instance, null,
            Fake<IEsirPersistenceService>.With(("UpdateSettings", a => { saved.Add(a[0]); return Task.CompletedTask; })),
            Fake<IEsirSettingsService>.With(("RefreshSettingsAsync", _ => Task.CompletedTask)),
            Fake<IEsirAppSettingsService>.With(("UpdateSettings", _ => null)),
            null, null, null, null, null, null, null, null, logging);

        await Assert.ThrowsAsync<Esir.Core.Exceptions.EsirValidationException>(() => processor.UpdateSettingsAsync(new EsirSettings { SdcServiceHost = "", LogLevel = EsirLogLevel.Error }));
        Assert.Equal((LogEventLevel.Information, 0), (levelSwitch.MinimumLevel, saved.Count));

        await processor.UpdateSettingsAsync(new EsirSettings { SdcServiceHost = "localhost", LogLevel = EsirLogLevel.Error });
        Assert.Equal((LogEventLevel.Error, 1), (levelSwitch.MinimumLevel, saved.Count));
    }
}
