using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Esir.Api;
using Esir.Core;
using Esir.Tests.Server;
using Microsoft.Extensions.DependencyInjection;

namespace Esir.Tests.FileMode;

/// <summary>
/// The server as it runs, with the signing device and printing stand-ins on free ports and file
/// mode switched on in its settings (temporary input and output folders).
/// </summary>
public class FileModeServer : IAsyncLifetime
{
    public const string DEVICE_UID = "FMTEST01";

    private readonly string _Root = Directory.CreateTempSubdirectory("esir-filemode").FullName;
    private readonly List<Process> _StandIns = new();
    private EsirServerFactory _Factory;

    public string InputFolder => Path.Combine(_Root, "Input");
    public string OutputFolder => Path.Combine(_Root, "Output");
    public string PrintedFolder => Path.Combine(_Root, "Printed");
    public IEsirRequestProcessor Processor => _Factory.Services.GetRequiredService<IEsirRequestProcessor>();

    public async Task InitializeAsync()
    {
        var sdcPort = await StartStandIn("SdcService", $"--Sdc:Uid={DEVICE_UID}", $"--Sdc:StateFile={Path.Combine(_Root, "sdc-state.json")}");
        var printingPort = await StartStandIn("PrintingService");

        _Factory = new EsirServerFactory();
        _Factory.CreateClient().Dispose();
        Directory.CreateDirectory(InputFolder);
        Directory.CreateDirectory(OutputFolder);

        var settings = Processor.GetSettings();
        settings.FileModeEnabled = true;
        settings.FileProcessingInterval = 1;
        settings.InputFolder = InputFolder;
        settings.OutputFolder = OutputFolder;
        settings.SdcType = SdcType.ESDC;
        settings.SdcServiceHost = "localhost";
        settings.SdcServicePort = sdcPort;
        settings.PrintingServiceHost = "localhost";
        settings.PrintingServicePort = printingPort;
        settings.PrinterType = PrinterType.PosPrinter;
        await Processor.UpdateSettingsAsync(settings);
        Assert.Equal("\"0100\"", await Processor.VerifyPin("1234"));
    }

    /// <summary>
    /// Moves the request into the input folder and waits for its answer.
    /// </summary>
    public async Task<string> Answer(string fileName, string content)
    {
        var staged = Path.Combine(_Root, fileName);
        await File.WriteAllTextAsync(staged, content);
        File.Move(staged, Path.Combine(InputFolder, fileName));

        var answer = Path.Combine(OutputFolder, Path.GetFileNameWithoutExtension(fileName) + ".rsp");
        for (var i = 0; i < 300; i++)
        {
            if (File.Exists(Path.Combine(OutputFolder, fileName)) && File.Exists(answer)
                && await File.ReadAllTextAsync(answer) is { Length: > 0 } text && text.EndsWith('\n'))
            {
                return text;
            }
            await Task.Delay(100);
        }
        throw new TimeoutException("No answer for " + fileName);
    }

    public static string Line(string key, string value) => key.PadRight(30) + value;

    public async Task DisposeAsync()
    {
        if (_Factory != null)
        {
            await _Factory.DisposeAsync();
        }
        foreach (var process in _StandIns)
        {
            process.Kill(entireProcessTree: true);
            process.Dispose();
        }
    }

    /// <summary>
    /// Runs the stand-in's built program from stubs/ (built first if missing) and waits until it listens.
    /// </summary>
    private async Task<int> StartStandIn(string name, params string[] args)
    {
        var stubDir = Path.Combine(RepoRoot(), "stubs", name);
        var dll = Path.Combine(stubDir, "bin", "Debug", "net10.0", name + ".dll");
        if (!File.Exists(dll))
        {
            using var build = Process.Start("dotnet", $"build \"{Path.Combine(stubDir, name + ".csproj")}\"")!;
            await build.WaitForExitAsync();
        }

        var port = Issuing.SdcStandIn.FreePort();
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(dll);
        start.ArgumentList.Add("--urls");
        start.ArgumentList.Add($"http://localhost:{port}");
        args.ToList().ForEach(start.ArgumentList.Add);
        start.Environment["PRINTING_OUTPUT_DIR"] = PrintedFolder;
        var process = Process.Start(start)!;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _StandIns.Add(process);

        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, port);
                return port;
            }
            catch (SocketException)
            {
                await Task.Delay(100);
            }
        }
        throw new TimeoutException(name + " did not start");
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Esir.sln")))
        {
            dir = dir.Parent!;
        }
        return dir.FullName;
    }
}
