// Stand-in for the utilities library's VCRegistryHelper: reads values over Microsoft.Win32.Registry
// (under Mono a file-based registry; MONO_REGISTRY_PATH points it at a folder).
using System;
using System.Security;
using Microsoft.Win32;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Reads values from the registry.
    /// </summary>
    public class VCRegistryHelper : IVCRegistryHelper
    {
        /// <summary>
        /// Reads a value below HKEY_LOCAL_MACHINE as text.
        /// </summary>
        /// <param name="subKeyPath">Path of the key below HKEY_LOCAL_MACHINE, parts separated by '\'.</param>
        /// <param name="valueName">Name of the value in that key.</param>
        /// <returns>The value as text; a failure when the key or the value is missing.</returns>
        public IVCResult<string> ReadLocalMachineSubKeyString(string subKeyPath, string valueName)
        {
            if (string.IsNullOrEmpty(subKeyPath) || valueName == null)
            {
                SLBTracer.Trace(BTraceLevel.Err, "Registry key path or value name is missing!");
                return new VCResult<string>();
            }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath, false))
                {
                    if (key == null)
                    {
                        SLBTracer.Text(BTraceLevel.Wrn, "Registry key HKLM\\{0} not found.", subKeyPath);
                        return new VCResult<string>();
                    }

                    object value = key.GetValue(valueName);
                    if (value == null)
                    {
                        SLBTracer.Text(BTraceLevel.Wrn, "Registry value {0} not found in HKLM\\{1}.", valueName, subKeyPath);
                        return new VCResult<string>();
                    }

                    return new VCResult<string>(value.ToString(), true);
                }
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Reading HKLM\\{0}\\{1} failed: {2}", subKeyPath, valueName, e.Message);
                return new VCResult<string>();
            }
        }

        /// <summary>
        /// The names of the keys directly below a key of HKEY_LOCAL_MACHINE.
        /// </summary>
        /// <param name="subKeyPath">Path of the key below HKEY_LOCAL_MACHINE, parts separated by '\'.</param>
        /// <returns>The names; a successful null when the key does not exist; a failure when it
        /// can't be read.</returns>
        public IVCResult<string[]> GetSubKeyNames(string subKeyPath)
        {
            if (string.IsNullOrEmpty(subKeyPath))
            {
                SLBTracer.Trace(BTraceLevel.Err, "Registry key path is missing!");
                return new VCResult<string[]>();
            }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath, false))
                {
                    if (key == null)
                    {
                        SLBTracer.Text(BTraceLevel.Wrn, "Registry key HKLM\\{0} not found.", subKeyPath);
                        return new VCResult<string[]>(null, true);
                    }

                    return new VCResult<string[]>(key.GetSubKeyNames(), true);
                }
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Reading the subkeys of HKLM\\{0} failed: {1}", subKeyPath, e.Message);
                return new VCResult<string[]>();
            }
        }
    }
}
