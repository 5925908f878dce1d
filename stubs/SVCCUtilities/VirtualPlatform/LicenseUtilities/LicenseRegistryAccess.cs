// Stand-in for the outside licence utilities: reads the configured licence server from the registry.
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Siemens.VirtualPlatform.LicenseUtilities
{
    /// <summary>
    /// Reads the licence server setting from the registry:
    /// HKEY_LOCAL_MACHINE\SOFTWARE\Siemens\VirtualPlatform\License, string value "LicenseServer"
    /// (a licence file path or port@host; several separated by ';'). On Mono the registry is file
    /// based (MONO_REGISTRY_PATH). The setting only names a server; the stand-in licence server
    /// refuses anyway.
    /// </summary>
    public static class LicenseRegistryAccess
    {
        /// <summary>The key under HKEY_LOCAL_MACHINE that holds the setting.</summary>
        public const string LicenseKeyPath = @"SOFTWARE\Siemens\VirtualPlatform\License";

        /// <summary>The string value that holds the licence server.</summary>
        public const string LicenseServerValueName = "LicenseServer";

        /// <summary>
        /// The configured licence server, trimmed; empty if the key or value is missing or unreadable.
        /// </summary>
        public static string ReadLicensePathsFromRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicenseKeyPath, false))
                {
                    string value = key?.GetValue(LicenseServerValueName) as string;
                    return value?.Trim() ?? string.Empty;
                }
            }
            catch (Exception ex) when (ex is SecurityException || ex is IOException || ex is UnauthorizedAccessException || ex is ObjectDisposedException)
            {
                return string.Empty;
            }
        }
    }
}
