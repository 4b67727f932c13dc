using Esir.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Esir.Persistence.SQLite;

public static class EsirPersistenceServiceCollectionExtension
{
    /// <summary>
    /// One instance for the app, as the singletons that use it expect. The host calls
    /// InitializeAsync before the settings and licence services read from it.
    /// </summary>
    public static void AddEsirSQLitePersistence(this IServiceCollection services)
    {
        services.AddSingleton<IEsirPersistenceService, EsirSQLitePersistenceService>();
    }
}
