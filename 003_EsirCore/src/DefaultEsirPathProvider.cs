/*
 * Builds the absolute folders and file names the service uses, all derived on each access from one
 * machine-wide application-data root. Database, service root (which also holds settings and logs)
 * and temp each get their own subfolder.
 */
namespace Esir.Core
{
	public class DefaultEsirPathProvider : IEsirPathProvider
	{
		/// <summary>
		/// All folders sit under CommonApplicationData, so every user of the machine shares them.
		/// For example, the database goes to telteMex/ESIR+/Database there.
		/// </summary>
		public string DefaultAbsoluteDatabasePath => Path.Combine(AbsoluteAppDataPath, DefaultRelativeDatabasePath);

		string AbsoluteAppDataPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

		string DefaultRelativeDatabasePath => Path.Combine("telteMex", "ESIR+", "Database");

		string ServerRootPath => Path.Combine("telteMex", "ESIR+", "Service");

		public string AbsoluteServerRootPath => Path.Combine(AbsoluteAppDataPath, ServerRootPath);

		/// <summary>
		/// Logs nest inside the service root, so the result is
		/// &lt;root&gt;/telteMex/ESIR+/Service/Log-System.
		/// </summary>
		public string AbsoluteLogPath => Path.Combine(AbsoluteAppDataPath, Path.Combine(ServerRootPath, LogFolderName));

		public string LogFolderName => "Log-System";

		public string LogFileName => "esir-system-.log";

		public string ServiceStartupLogFileName => "esir-system-startup.log";

		/// <summary>
		/// Settings share the service root folder, so appsettings.json sits directly beside the
		/// Log-System folder.
		/// </summary>
		public string AbsoluteSettingsPath => Path.Combine(AbsoluteAppDataPath, ServerRootPath);

		public string AbsoluteSettingsFilePath => Path.Combine(AbsoluteSettingsPath, "appsettings.json");

		private string TempPath => Path.Combine("telteMex", "ESIR+", "Temp");

		public string AbsoluteTempPath => Path.Combine(AbsoluteAppDataPath, TempPath);

	}
}
