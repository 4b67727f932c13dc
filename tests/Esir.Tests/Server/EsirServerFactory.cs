using Esir.Core;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

// The servers and stand-ins the tests start take free ports one after another, never at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Esir.Tests.Server;

/// <summary>
/// The server program as it starts, with its data in a temporary folder.
/// </summary>
public class EsirServerFactory : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.ConfigureTestServices(services => services.AddSingleton<IEsirPathProvider>(new TestPathProvider()));
    }
}
