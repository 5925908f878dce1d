/*
 * Keeps a persisted list of processes announced by events, and on Clean stops any of them that
 * still run. RegisterProcess and UnregisterProcess events carry a process id in LParam;
 * registering reads that process's details and adds them to the data service's list, and
 * unregistering removes entries by that id. Clean copies the list under the same lock the data
 * service takes, terminates each process that is still active and waits for it to exit. It empties
 * the stored list only when every process was handled. SaveStartMode passes the start mode and the
 * relevant process ids to the same data service.
 */
using System.Diagnostics;
using System.Collections.Generic;

using Siemens.VirtualCommisioning.Utilities;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxComponentProcessService : IMWComponentProcessService, IVMxEventListener
    {

        #region member

        /// <summary>
        /// Shared with the data service's own callers; its ActiveProcessList instance doubles as
        /// the lock object in Clean.
        /// </summary>
        private readonly IMWPersistentDataService _persistentDataService;
        /// <summary>
        /// Read only by SaveStartMode and only when the mode is not StandAlone, so it is never
        /// touched in standalone mode.
        /// </summary>
        private IMWAnotherAppHelper _anotherAppHelper;
        private MWModeEnum _modeEnum;

        #endregion

        #region public member

        public VMxComponentProcessService(IMWPersistentDataService persistentDataService, MWModeEnum modeEnum, IMWAnotherAppHelper anotherAppHelper)
        {
            _anotherAppHelper = anotherAppHelper;
            _modeEnum = modeEnum;
            _persistentDataService = persistentDataService;
        }

        #endregion

        #region IMWComponentProcessService Members

        /// <summary>
        /// LParam holds the process id for both handled event types; any other event type falls
        /// through the switch and is ignored.
        /// </summary>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (args == null
                || args.Event == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.RegisterProcess:
                    RegisterActiveProcess(args.Event.LParam);
                    return;
                case VMxEventTypeEnum.UnregisterProcess:
                    UnregisterActiveprocess(args.Event.LParam);
                    return;
            }
        }

        private void RegisterActiveProcess(uint activePid)
        {
            // Id 0 is rejected before any lookup or list change.
            if (0 == activePid)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid process id!");
                return;
            }
            if (null == _persistentDataService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return;
            }

            // The stored entry is built from the information read here, not from the bare id, so a
            // process whose details can't be read is never listed.
            VCResult<VCProcInfo> readResult = VCProcInfo.ReadProcessInformation((int)activePid, 5000);
            if (!readResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read process information for %d!", (int)activePid);
                return;
            }

            if (!_persistentDataService.AddActiveProcess(readResult.Value.ToActiveProcess()))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't add active process for %d!", (int)activePid);
                return;
            }
        }

        private void UnregisterActiveprocess(uint removedPid)
        {
            if (0 == removedPid)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid process id!");
                return;
            }
            if (null == _persistentDataService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return;
            }

            // Only the id is filled in because the data service matches entries by Pid alone, so
            // every entry with this id is removed.
            if (!_persistentDataService.RemoveActiveProcess(new VCActiveProcess((int)removedPid)))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't remove active process!");
                return;
            }
        }


        public bool Clean()
        {
            if (null == _persistentDataService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // A copy: the event thread removes processes (UnregisterProcess) while this one cleans.
            List<IVCActiveProcess> activeProcessList;
            // Locking the list instance itself matches the lock in the data service's add, remove
            // and clear methods, so the copy never sees a half-finished change.
            lock (_persistentDataService.ActiveProcessList)
            {
                activeProcessList = new List<IVCActiveProcess>(_persistentDataService.ActiveProcessList);
            }
            // An empty list returns true without clearing or committing anything.
            if (0 == activeProcessList.Count)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "No active marked processes found, nothing to clean.");
                return true;
            }

            bool allActiveProcessesCleaned = true;
            // A failure does not stop the loop, so every listed process gets an attempt and each
            // failing file name is logged.
            foreach (var item in activeProcessList)
            {
                if (!CleanActiveProcess(item))
                {
                    allActiveProcessesCleaned = false;
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), item.FileName);
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                }
            }
            // The stored list is kept when any process failed, so a later Clean retries; entries
            // already stopped then count as inactive and succeed.
            if (!allActiveProcessesCleaned)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't clean all active processes!");
                return false;
            }

            if (!_persistentDataService.ClearActiveProcesses())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to clear active process list!");
                return false;
            }

            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Active processes cleaned successfull.");
            return true;
        }

        /// <summary>
        /// Returns true when the process is already gone or was terminated and exited within the
        /// timeout, and false when termination or the wait fails.
        /// </summary>
        private bool CleanActiveProcess(IVCActiveProcess item)
        {
            VCProcInfo procInfo = new VCProcInfo(item.Pid, item.ModuleName, item.FileName);
            VCProcCtrl procControl = new VCProcCtrl();
            if (!procControl.IsActiveProcess(procInfo))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Process {0} is not active anymore.", item.ModuleName);
                return true;
            }

            if (!procControl.TerminateProcess(procInfo))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Process {0} (Pid={1}) can't be terminated!", item.ModuleName, item.Pid);
                return false;
            }

            // 1000 * 90 = 90000 ms, that is 90 seconds.
            int terminateTimeoutMs = 1000 * 90;
            if (!procControl.WaitForClose(procInfo.PID, terminateTimeoutMs))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Process {0} (Pid={1}) didn't terminate!", item.ModuleName, item.Pid);
                return false;
            }

            return true;
        }


        /// <summary>
        /// In standalone mode the other application is stored as name "" and pid 0; otherwise both
        /// come from the helper, and the current process id is saved in either case.
        /// </summary>
        public bool SaveStartMode()
        {
            bool runStandAlone = _modeEnum == MWModeEnum.StandAlone;
            string anotherAppName = runStandAlone ? "" : _anotherAppHelper.AppName;
            int anotherAppPid = runStandAlone ? 0 : _anotherAppHelper.GetAnotherAppPID();
            int currentProcessId = Process.GetCurrentProcess().Id;

            return _persistentDataService.SaveStartMode(runStandAlone, anotherAppName, anotherAppPid, currentProcessId);
        }

        #endregion
    }
}
