/*
 * Names the locations for logs, the service startup log, settings, temporary files, the default
 * database and the server root, some as absolute paths and some as plain names.
 */
namespace Esir.Core;

public interface IEsirPathProvider
{
    string AbsoluteLogPath { get; }
    string LogFolderName { get; }
    string LogFileName { get; }
    string AbsoluteServerRootPath { get; }
    string ServiceStartupLogFileName { get; }
    string DefaultAbsoluteDatabasePath { get; }
    string AbsoluteSettingsFilePath { get; }
    string AbsoluteSettingsPath { get; }
    string AbsoluteTempPath { get; }
}
