using System;
using System.Configuration;

namespace Services
{
	/// <summary>
	/// Provides centralized access to application configuration values from App.config
	/// Eliminates string literals scattered throughout the codebase
	/// </summary>
	public static class ConfigurationService
	{
		/// <summary>
		/// Machine token for API authentication
		/// </summary>
		public static string MachineToken => ReadSetting("machineToken");
		
		/// <summary>
		/// API endpoint URL for communicating with the cloud service
		/// </summary>
		public static string ApiEndpoint => ReadSetting("apiEndpoint");
		
		/// <summary>
		/// RIP server URI for communication
		/// </summary>
		public static string RipServerUri => ReadSetting("ripServerUri");
		
		/// <summary>
		/// RIP server hot folder path for job submission
		/// </summary>
		public static string RipServerHotFolderPath => ReadSetting("ripServerHotFolderPath");
		
		/// <summary>
		/// Scanner IP address
		/// </summary>
		public static string ScannerIpAddress => ReadSetting("scannerIpAddress");
		
		/// <summary>
		/// Scanner port
		/// </summary>
		public static string ScannerPort => ReadSetting("scannerPort");
		
		/// <summary>
		/// Printer hot folder path for print submission
		/// </summary>
		public static string PrinterHotFolderPath => ReadSetting("printerHotFolderPath");
		
		/// <summary>
		/// Temporary hot folder path
		/// </summary>
		public static string TempHotFolderPath => ReadSetting("tempHotFolderPath");
		
		/// <summary>
		/// Print file type
		/// </summary>
		public static string PrintFileType => ReadSetting("printFileType");
		
		/// <summary>
		/// File check interval
		/// </summary>
		public static string FileCheckInterval => ReadSetting("fileCheckInterval");
		
		/// <summary>
		/// Development mode enabled
		/// </summary>
		public static bool DevMode => (ConfigurationManager.AppSettings["devMode"] ?? "").Equals("true", StringComparison.InvariantCultureIgnoreCase);
		
		/// <summary>
		/// Batch mode enabled for batch processing
		/// </summary>
		public static bool BatchMode => (ConfigurationManager.AppSettings["batchMode"] ?? "").Equals("true", StringComparison.InvariantCultureIgnoreCase);
		
		/// <summary>
		/// Multi-file RIP enabled for processing multiple files per job
		/// </summary>
		public static bool MultiFileRip => (ConfigurationManager.AppSettings["multiFileRip"] ?? "").Equals("true", StringComparison.InvariantCultureIgnoreCase);
		
		/// <summary>
		/// Use pre-ripped files
		/// </summary>
		public static bool UsePreRippedFiles => (ConfigurationManager.AppSettings["usePreRipped"] ?? "").Equals("true", StringComparison.InvariantCultureIgnoreCase);
		
		/// <summary>
		/// Fetch files from remote API
		/// </summary>
		public static bool FetchFiles => (ConfigurationManager.AppSettings["fetchFiles"] ?? "").Equals("true", StringComparison.InvariantCultureIgnoreCase);
		
		/// <summary>
		/// Job time interval
		/// </summary>
		public static string JobTimeInterval => ReadSetting("jobTimeInterval");
		
		/// <summary>
		/// Reads a setting from ConfigurationManager with fallback to empty string
		/// </summary>
		private static string ReadSetting(string key)
		{
			// Any exception raised while reading the config file is swallowed, so callers get a
			// string and never an exception or null. The bool flags above read AppSettings
			// directly, outside this guard, so a config read failure there reaches the caller
			// instead.
			try
			{
				// An absent key and a key set to an empty value both yield an empty string, and
				// the caller cannot tell them apart. Numeric settings such as scannerPort,
				// fileCheckInterval and jobTimeInterval are returned as raw text, and callers must
				// parse them.
				return ConfigurationManager.AppSettings[key] ?? "";
			}
			catch
			{
				// If ConfigurationManager is not available, return empty string
				return "";
			}
		}
	}
}
