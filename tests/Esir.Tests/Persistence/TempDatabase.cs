using Esir.Core;
using Esir.Persistence.SQLite;
using Microsoft.Extensions.Logging.Abstractions;

namespace Esir.Tests.Persistence;

/// <summary>
/// The persistence service as the server builds it (settings file service, path provider), on a
/// fresh database in a temporary folder that is removed afterwards.
/// </summary>
public sealed class TempDatabase : IAsyncLifetime, IEsirPathProvider
{
    private readonly string _Root = Path.Combine(Path.GetTempPath(), "esir-tests-" + Guid.NewGuid().ToString("N"));

    public TempDatabase()
    {
        Service = new EsirSQLitePersistenceService(new EsirAppSettingsService(this), this, NullLogger<EsirSQLitePersistenceService>.Instance);
    }

    public EsirSQLitePersistenceService Service { get; }

    public Task InitializeAsync() => Service.InitializeAsync();

    public async Task DisposeAsync()
    {
        await Service.DisposeAsync();
        Directory.Delete(_Root, true);
    }

    public string DefaultAbsoluteDatabasePath => Path.Combine(_Root, "Database");
    public string AbsoluteSettingsPath => Path.Combine(_Root, "Service");
    public string AbsoluteSettingsFilePath => Path.Combine(AbsoluteSettingsPath, "appsettings.json");
    public string AbsoluteLogPath => Path.Combine(_Root, "Log");
    public string LogFolderName => "Log";
    public string LogFileName => "esir-.log";
    public string AbsoluteServerRootPath => _Root;
    public string ServiceStartupLogFileName => "startup.log";
    public string AbsoluteTempPath => Path.Combine(_Root, "Temp");
}
