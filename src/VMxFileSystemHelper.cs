using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.IO;
using System.Security;


namespace Siemens.VirtualPlatform.Middleware
{
	public class VMxFileSystemHelper
	{
		// compare two pathNames (ignore case and trailing backslashes/slashes)
		public bool ComparePathes(string path1, string path2)
		{
			string workPath1 = GetComparablePathString(path1);
			string workPath2 = GetComparablePathString(path2);

			// For empty paths we return false in all cases.
			// That means we have "no path" and we can't compare no pathes.
			if (string.IsNullOrEmpty(workPath1) || string.IsNullOrEmpty(workPath2))
				return false;

			return workPath1.Equals(workPath2);
		}


		// returns full path string
		public string GetFullPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return string.Empty;

			string fullPath;
			try
			{
				// Relative paths resolve against the current working directory, so the same
				// relative input can give different results as it changes.
				fullPath = Path.GetFullPath(path);
			}
			catch (ArgumentNullException ex)
			{
				// Every failure case collapses to an empty string, which ComparePathes treats as
				// "no path".
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.ToString());
				return string.Empty;
			}
			catch (ArgumentException ex)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
				return string.Empty;
			}
			catch (SecurityException ex)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "SecurityException: {0}", ex.ToString());
				return string.Empty;
			}
			catch (NotSupportedException ex)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
				return string.Empty;
			}
			catch (PathTooLongException ex)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "PathTooLongException: {0}", ex.ToString());
				return string.Empty;
			}
			return fullPath;
		}


		// returns a full path string in lower case without any trailing \\ or / characters
		private string GetComparablePathString(string path)
		{
			string resultString = GetFullPath(path);

			// empty path in, empty path out
			if (string.IsNullOrEmpty(resultString))
				return string.Empty;

			char[] trimChars = { '\\', '/' };
			// Trimming both separator kinds lets "C:\Data\" and "c:\data" match; ToLower follows
			// the current culture.
			return resultString.TrimEnd(trimChars).ToLower();
		}

	} // class
}	// namespace
