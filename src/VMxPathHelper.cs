using System;
using System.IO;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// Provides access to path strings
	/// </summary>
	public static class VMxPathHelper
	{
		private static readonly string _strMWPersistentDataFile = "VMxMiddleware.xml";
		private static readonly string _strTemplateMachineProjectFile = "machine_Template.vcp";
		private static readonly string _strInfixSiemensFolder = "Siemens";
		private static readonly string _strInfixSinumerikFolder = "Automation";
		private static readonly string _str840evoVCFolder = "VMxMiddleware"; //LocalAppdata folder should have this name, independent of the instance
		private static readonly string _strNcuFolder = "ncu";
		private static readonly string _strDiagFolderName = "log";
		private static readonly string _strDiagServerOutFolderName = "diagnosis";
		private static readonly string _strtimeMeasurementsFile = "timeMeasurements.csv";

		private static readonly string _strPathSeperator = "\\";


		/// <summary>
		/// Gets the path to the project template file.
		/// </summary>
		/// <returns>Path to project template file</returns>
		public static string GetProjectTemplateFilePath()
		{
			// The assembly folder already ends in a separator, which Path.Combine accepts without
			// doubling it. The template therefore sits next to the running assembly, not in the
			// per-user folder.
			return System.IO.Path.Combine(GetExecutingAssemblyPath(), _strTemplateMachineProjectFile);
		}

		/// <summary>
		/// Gets the path to the timeMeasurements.csv file.
		/// </summary>
		/// <returns>Path to file</returns>
		public static string GetTimeMeasurementsFilePath()
		{
			// The file sits directly in the per-user root, beside the persistent XML file.
			return System.IO.Path.Combine(GetLocalUserDirPath(), _strtimeMeasurementsFile);
		}
		
		/// <summary>
		/// Gets the path to the ncu folder in LocalApplicationData.
		/// </summary>
		/// <returns>Path to ncu folder</returns>
		public static string GetLocalUserNcuDirPath()
		{
			return System.IO.Path.Combine(GetLocalUserDirPath(), _strNcuFolder);
		}

		/// <summary>
		/// Gets the path to the VMx middleware persistent xml file.
		/// </summary>
		/// <returns>Path to VMxMiddleware.xml persistent xml file</returns>
		public static string GetMWPersistentDataFilePath()
		{
			// The persistent data folder is the same as the per-user root, so this file sits
			// beside the ncu, log and diagnosis folders.
			return System.IO.Path.Combine(GetMWPersistentDataDirPath(), _strMWPersistentDataFile);
		}

		/// <summary>
		/// Gets the path to the VMx middleware persistent data folder.
		/// </summary>
		/// <returns>Path to VMx middleware persistent data folder</returns>
		public static string GetMWPersistentDataDirPath()
		{
			// This is kept as a separate method so callers do not depend on the data folder being
			// the per-user root.
			return GetLocalUserDirPath();
		}

		/// <summary>
		/// Gets the LocalAppdata folder path
		/// </summary>
		/// <returns>Path to LocalAppdata folder</returns>
		private static string GetLocalUserDirPath()
		{
			// This is resolved on every call rather than cached, so each path follows the current
			// user's profile.
			string strExportedEnvironmentVariable = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// The folder name is fixed, with no instance part, so every instance for a user shares
			// one tree, such as <LocalAppData>\Siemens\Automation\VMxMiddleware.
			return Path.Combine(strExportedEnvironmentVariable, _strInfixSiemensFolder,
				_strInfixSinumerikFolder, _str840evoVCFolder);
		}

		/// <summary>
		/// Gets the VMx middleware diagnostics folder.
		/// </summary>
		/// <returns>VMx middleware diagnostics folder</returns>
		public static string GetDiagPath()
		{
			// Log output goes to "log" under the per-user root, apart from the diagnosis server's
			// own output.
			return Path.Combine(GetLocalUserDirPath(), _strDiagFolderName);
		}

		/// <summary>
		/// Gets the VMx middleware diagnostics server output folder
		/// </summary>
		/// <returns>VMx middleware diagnostics server output folder</returns>
		public static string GetDiagServerOutPath()
		{
			return Path.Combine(GetLocalUserDirPath(), _strDiagServerOutFolderName);
		}

		/// <summary>
		/// Gets the VMx middleware diagnostics server folder
		/// </summary>
		/// <returns>VMx middleware diagnostics server folder</returns>
		public static string GetDiagServerPath()
		{
			// The server binaries ship beside the assembly, while its output goes to the per-user
			// "diagnosis" folder.
			return Path.Combine(GetExecutingAssemblyPath(), "diagserver");
		}

        /// <summary>
        /// Gets the current VMx middleware diagnostics server executable
        /// </summary>
        /// <returns>VMx middleware diagnostics server executable</returns>
        public static string GetDiagServerExecutablePath()
        {
            // This uses plain concatenation rather than Path.Combine, so the result is only valid
            // with backslash separators. An example is <assemblyDir>\diagserver\diag_server.exe.
            return GetDiagServerPath() + _strPathSeperator + "diag_server.exe";
        }

        /// <summary>
        /// Gets path to where the VMxMiddleware.dll is located
        /// </summary>
        /// <returns>Path to the VMxMiddleware.dll</returns>
        private static string GetExecutingAssemblyPath()
		{
			// This returns the assembly folder with a trailing backslash, for example "C:\x\bin"
			// becomes "C:\x\bin\".
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + _strPathSeperator;
		}
	}
}
