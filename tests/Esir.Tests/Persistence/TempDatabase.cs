using Esir.Core;
using Esir.Persistence.SQLite;
using Esir.Tests.Server;
using Microsoft.Extensions.Logging.Abstractions;

namespace Esir.Tests.Persistence;

/// <summary>
/// The persistence service as the server builds it (settings file service, path provider), on a
/// fresh database in a temporary folder that is removed afterwards.
/// </summary>
public sealed class TempDatabase : IAsyncLifetime
{
    public TempDatabase()
    {
        Paths = new TestPathProvider();
        Service = new EsirSQLitePersistenceService(new EsirAppSettingsService(Paths), Paths, NullLogger<EsirSQLitePersistenceService>.Instance);
    }

    public IEsirPathProvider Paths { get; }

    public EsirSQLitePersistenceService Service { get; }

    public Task InitializeAsync() => Service.InitializeAsync();

    public async Task DisposeAsync()
    {
        await Service.DisposeAsync();
        Directory.Delete(Paths.AbsoluteServerRootPath, true);
    }
}
