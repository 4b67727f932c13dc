extern alias sdc;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Esir.Tests.Issuing;

/// <summary>
/// The signing device stand-in (stubs/SdcService) listening on a free local port, keeping its
/// counters in a fresh temporary folder.
/// </summary>
public class SdcStandIn : WebApplicationFactory<sdc::Program>
{
    public int Port { get; } = FreePort();

    public SdcStandIn()
    {
        Environment.SetEnvironmentVariable("Sdc__StateFile", Path.Combine(Directory.CreateTempSubdirectory("sdc-test").FullName, "state.json"));
        UseKestrel(Port);
        StartServer();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
