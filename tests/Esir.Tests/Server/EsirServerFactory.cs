using Esir.Core;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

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
