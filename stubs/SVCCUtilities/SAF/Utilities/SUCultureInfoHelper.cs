// Stand-in for the outside file-helper library: finds installed cultures and sets the thread's culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Siemens.SAF.Utilities.Interfaces;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// A culture counts as installed when a folder named after it (satellite resources, e.g. "de" or
    /// "de-DE") sits in the given folder. The default culture, en-US, whose resources live in the
    /// main assemblies, is always installed.
    /// </summary>
    public class SUCultureInfoHelper
    {
        /// <summary>The culture used when no other one fits: en-US.</summary>
        public CultureInfo DefaultCultureInfo { get; } = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Lists the cultures installed in the folder (a file path means the file's folder).
        /// Fails if the folder does not exist or cannot be read.
        /// </summary>
        public ISUResult<List<CultureInfo>> GetInstalledCultureInfos(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return SUResult<List<CultureInfo>>.Failed();
            }
            string folder = SUPath.ToPlatformPath(path);
            try
            {
                if (File.Exists(folder))
                {
                    folder = Path.GetDirectoryName(folder);
                }
                if (!Directory.Exists(folder))
                {
                    return SUResult<List<CultureInfo>>.Failed();
                }

                List<CultureInfo> cultures = new List<CultureInfo> { DefaultCultureInfo };
                foreach (string subFolder in Directory.GetDirectories(folder))
                {
                    CultureInfo culture = ToCulture(Path.GetFileName(subFolder));
                    if (culture != null && !cultures.Contains(culture))
                    {
                        cultures.Add(culture);
                    }
                }
                return SUResult<List<CultureInfo>>.Ok(cultures);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return SUResult<List<CultureInfo>>.Failed();
            }
        }

        /// <summary>
        /// Sets the current thread's UI culture (resource lookup). The formatting culture is left as
        /// it is so number parsing does not change. False for null.
        /// </summary>
        public bool SetThreadCultureInfo(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                return false;
            }
            try
            {
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static CultureInfo ToCulture(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            try
            {
                CultureInfo culture = CultureInfo.GetCultureInfo(name);
                // Only exact culture names count; the invariant culture is no installed language.
                if (culture.Equals(CultureInfo.InvariantCulture) || !string.Equals(culture.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return culture;
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
