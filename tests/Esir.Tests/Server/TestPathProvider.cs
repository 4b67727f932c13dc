using Esir.Core;

namespace Esir.Tests.Server;

/// <summary>
/// Puts the database, settings and temp files of one test run into a fresh temporary folder.
/// </summary>
public class TestPathProvider : IEsirPathProvider
{
    private readonly string _Root = Directory.CreateTempSubdirectory("esir-test").FullName;

    public string AbsoluteLogPath => Path.Combine(_Root, LogFolderName);
    public string LogFolderName => "Log";
    public string LogFileName => "esir-.log";
    public string AbsoluteServerRootPath => _Root;
    public string ServiceStartupLogFileName => "startup.log";
    public string DefaultAbsoluteDatabasePath => Path.Combine(_Root, "Database");
    public string AbsoluteSettingsFilePath => Path.Combine(_Root, "appsettings.json");
    public string AbsoluteSettingsPath => _Root;
    public string AbsoluteTempPath => Path.Combine(_Root, "Temp");
}
