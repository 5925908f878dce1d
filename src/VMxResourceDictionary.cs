namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// Stores string resources.
	/// </summary>
	public static class VMxResourceDictionary
	{
		/// <summary>
		/// Header line text for timeMeasurements.csv file
		/// </summary>
		public static string TimeMeasurementCSVHeaderLine
		{
			get
			{
				// There are six comma-separated columns, in the order a measurement row must
				// follow. The last column name keeps its leading space.
				return "Komponentenname,Boot-Zeit,Shutdown-Zeit,Zykluszeit min,Zykluszeit max, Zykluszeit mittel";
			}
		}

		/// <summary>
		/// String to display for unknown programs in the Diagnostics Portal
		/// </summary>
		public static string UnknownProgramText
		{
			get { return "Unbekanntes Programm"; }
		}

		/// <summary>
		/// String to display for unknown programs in the Diagnostics Portal in combination with the PID of the program
		/// </summary>
		public static string UnknownProgramWithIdText
		{
			// This is a composite format string. Callers must supply the process id as argument
			// {0}, for example "Unbekanntes Programm (Id=42)".
			get { return UnknownProgramText + " (Id={0})"; }
		}
	}
}
