/*
 * Turns the ProcessLocked errors held by the service provider's error service into a readable list
 * of the processes holding the lock. It takes each error's process id, looks up that process's
 * module name and main window title, and writes one line per process. If the service cannot be
 * reached or yields nothing usable, the result falls back to a localized "unknown program" text.
 * The caller therefore always gets a non-empty string.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System.Text;
    using System.Collections.Generic;
    
    using Siemens.SAF.Libraries.Infrastructure.BTrace;
    using Siemens.VirtualCommisioning.Utilities;
    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    public class VMxErrorHelper
    {
        /// <summary>
        /// Can be null. Every access to the error service is guarded, so a missing provider or
        /// service is treated as "no errors" and traced, not thrown.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        public VMxErrorHelper(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// For example, two lock errors with pids 100 and 200 become two lines. The first is
        /// "module - title" when process 100 can be read. The second is the unknown-program-with-id
        /// text for 200 when it cannot.
        /// </summary>
        public string ReadLockingProcessNames()
        {
            string lockingProcessNames = string.Empty;
            if (HasErrors(MWErrorType.ProcessLocked))
            {
                lockingProcessNames = CollectLockingProcessesInformation();
            }
            // This is an empty result: no ProcessLocked errors, no reachable service, or entries
            // that were all skipped as unreadable. Replacing it here means callers never see an
            // empty string.
            if (string.IsNullOrEmpty(lockingProcessNames))
            {
                lockingProcessNames = VMxResourceDictionary.UnknownProgramText;
            }
            return lockingProcessNames;
        }

        /// <summary>
        /// Determines whether the specified error type has errors.
        /// </summary>
        /// <returns><c>true</c> if the specified error type has errors; otherwise, <c>false</c>.</returns>
        /// <param name="errorType">Error type.</param>
        private bool HasErrors(MWErrorType errorType)
        {
            // A missing service returns false, which callers cannot tell apart from a real "no
            // errors" answer. The trace line is the only sign of the difference.
            if (_serviceProvider == null || _serviceProvider.ErrorService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access error service!");
                return false;
            }
            return _serviceProvider.ErrorService.HasErrors(errorType);
        }

        /// <summary>
        /// Gets the error iterator.
        /// </summary>
        /// <returns>The error iterator.</returns>
        /// <param name="requestedErrorType">Requested error type.</param>
        private IEnumerator<object> GetErrorIterator(MWErrorType requestedErrorType)
        {
            if (_serviceProvider == null || _serviceProvider.ErrorService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access error service!");
                return null;
            }
            return _serviceProvider.ErrorService.GetErrorIterator(requestedErrorType);
        }

        /// <summary>
        /// Collects the locking processes information.
        /// </summary>
        /// <returns>The locking processes information.</returns>
        private string CollectLockingProcessesInformation()
        {
            if (!HasErrors(MWErrorType.ProcessLocked))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No process lock errors available!");
                return string.Empty;
            }
            IEnumerator<object> iterator = GetErrorIterator(MWErrorType.ProcessLocked);
            if (iterator == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No iterator available!");
                return string.Empty;
            }
            StringBuilder lockingProcesses = new StringBuilder();
            // Entries that do not have the expected two-level shape are traced and skipped, not
            // treated as fatal. The outer level is a component error element, and its Data must be
            // an int parameter error.
            while (iterator.MoveNext())
            {
                IMWComponentErrorElement errorElement = iterator.Current as IMWComponentErrorElement;
                if (errorElement == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read error element!");
                    continue;
                }
                IMWErrorWithInt32Parameter parameterErrorElement = errorElement.Data as IMWErrorWithInt32Parameter;
                if (parameterErrorElement == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read error element!");
                    continue;
                }
                // The int payload of a ProcessLocked error is used here as a Windows process id.
                int pid = parameterErrorElement.Data;
                VCResult<VCProcInfo> listOfProcesses = VCProcInfo.ReadProcessInformation(pid);
                string processNameWithTitle;
                // With ModuleName "app.exe" and MainWindowTitle "Main", the entry is "app.exe -
                // Main". With an empty title, it is just "app.exe".
                if (listOfProcesses.Succeeded)
                {
                    processNameWithTitle = listOfProcesses.Value.ModuleName;
                    if (!string.IsNullOrEmpty(listOfProcesses.Value.MainWindowTitle))
                    {
                        processNameWithTitle = $"{processNameWithTitle} - {listOfProcesses.Value.MainWindowTitle}";
                    }
                }
                else
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Can't read process information for pid %d!", pid);
                    // If the process can no longer be read, for example because it has exited, the
                    // pid is still shown through the resource format string. The user can then
                    // find it by id.
                    processNameWithTitle = string.Format(VMxResourceDictionary.UnknownProgramWithIdText, pid.ToString());
                }
                lockingProcesses.Append(processNameWithTitle);
                // Every entry, including the last, ends with a line break, so the returned text
                // ends with a newline.
                lockingProcesses.AppendLine();
            }
            return lockingProcesses.ToString();
        }
    }
}
