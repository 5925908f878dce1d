/*
 * Keeps the middleware's persistent data in an XML file that is loaded at construction and
 * rewritten after each change. The constructor reads the file when present and then fills any
 * missing sections with empty objects, so the middleware data and its StartMode are set
 * afterwards. Active processes live in a separate in-memory list that each save copies into an
 * array on the data object. The add, remove and clear methods lock that list and commit while
 * holding the lock, and SuppressCommit turns every commit into a no-op that returns false. The
 * finalizer clears StartMode and commits once more.
 */
using System;
using System.Collections.Generic;

using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;

using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxPersistentDataService : IMWPersistentDataService
    {
        #region public member

        /// <summary>
        /// Root of the data written to the file; replaced only by a successful read, otherwise
        /// created empty.
        /// </summary>
        public Siemens840evovc MWPersistentData { get; private set; }
        /// <summary>
        /// While true, changes stay in memory only and each Commit reports false.
        /// </summary>
        public bool SuppressCommit { get; set; }
        #endregion


        #region constructor & destructor

        public VMxPersistentDataService()
        {
            SuppressCommit = false;
            // Created before the read so that a file without an ActiveProcesses section leaves an
            // empty list rather than null.
            ActiveProcessList = new List<IVCActiveProcess>();
            InitializeMWPersistentData();
        }

        /// <summary>
        /// StartMode is nulled before the last commit so the saved file no longer holds a start
        /// mode; the save check looks only at the root and VMxMiddlewareData, so a null StartMode
        /// is still written.
        /// </summary>
        ~VMxPersistentDataService()
        {
            if (null != MWPersistentData?.VMxMiddlewareData?.StartMode)
            {
                MWPersistentData.VMxMiddlewareData.StartMode = null;
            }
            Commit();
        }

        #endregion

        #region IMWPersistentDataService Members

        /// <summary>
        /// Callers also lock on this instance; it is reassigned only by ReadMWPersistentData, which
        /// runs only during construction.
        /// </summary>
        public List<IVCActiveProcess> ActiveProcessList { get; private set; }

        #endregion

        #region private methods

        /// <summary>
        /// Checks whether the persistent data file already exists.
        /// </summary>
        private bool IsMWPersistentDataFileExisting()
        {
            SUFileHelper dataFileHelper = new SUFileHelper(VMxPathHelper.GetMWPersistentDataFilePath(), false);
            return dataFileHelper.Exists();
        }

        /// <summary>
        /// Reads the persistent data file.
        /// </summary>
        private bool ReadMWPersistentData()
        {
            VCXmlFileDataSerializer<Siemens840evovc> dataFileReader = new VCXmlFileDataSerializer<Siemens840evovc>(VMxPathHelper.GetMWPersistentDataFilePath(), GetType());
            if (!dataFileReader.ReadData())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read middleware persistent data!");
                return false;
            }
            // On any failure MWPersistentData stays null and InitEmptyMWPersistentDataSettings
            // later supplies defaults.
            if (null == dataFileReader.SerializationObj
                || null == dataFileReader.SerializationObj.VMxMiddlewareData)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access middleware persistent data!");
                return false;
            }

            if (null != dataFileReader.SerializationObj.VMxMiddlewareData.ActiveProcesses)
            {
                ActiveProcessList = ActiveProcessHelper.ToActiveProcessList(dataFileReader.SerializationObj.VMxMiddlewareData.ActiveProcesses);
            }
            // Assigned only after all checks pass, so a half-valid file never becomes the current
            // data.
            MWPersistentData = dataFileReader.SerializationObj;
            return true;
        }

        private bool CheckAndCreateMWPersistentDataDir()
        {
            SUDirHelper dataDirHelper = new SUDirHelper(VMxPathHelper.GetMWPersistentDataDirPath(), false);
            if (dataDirHelper.Exists())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Data file dir {0} already exists.", dataDirHelper.ToString());
                return true;
            }
            if (!dataDirHelper.Create())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to create data file dir at {0}", dataDirHelper.ToString());
                return false;
            }

            return true;
        }

        private bool SaveMWPersistentData()
        {
            if (null == MWPersistentData
            || null == MWPersistentData.VMxMiddlewareData)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid project data!");
                return false;
            }

            // The array is sized to the list and rebuilt on every save, so removed entries don't
            // linger; an empty list gives a zero-length array.
            CopyListToArray(() =>
            {
                MWPersistentData.VMxMiddlewareData.ActiveProcesses = new ActiveProcess[ActiveProcessList.Count];
                ActiveProcessHelper.CopyTo(ActiveProcessList, MWPersistentData.VMxMiddlewareData.ActiveProcesses, 0);
            }, nameof(ActiveProcessList));

            VCXmlFileDataSerializer<Siemens840evovc> dataFileWriter = new VCXmlFileDataSerializer<Siemens840evovc>(VMxPathHelper.GetMWPersistentDataFilePath(), GetType());
            dataFileWriter.SerializationObj = MWPersistentData;
            return dataFileWriter.SaveData();
        }

        /// <summary>
        /// Only an ArgumentException is logged with the list name before being rethrown; other
        /// exceptions pass through unlogged.
        /// </summary>
        private void CopyListToArray(Action copyAction, string listName)
        {
            try
            {
                copyAction.Invoke();
            }
            catch (ArgumentException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not transfer copy {0} to array: {1}", listName, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// A failed read is logged but not fatal; construction continues with default data.
        /// </summary>
        private void InitializeMWPersistentData()
        {
            if (IsMWPersistentDataFileExisting())
            {
                if (!ReadMWPersistentData())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ReadMWPersistentData failed!");
                }
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "No middleware persistent data file available, it's maybe the first start");
            }

            InitEmptyMWPersistentDataSettings();
        }

        /// <summary>
        /// Fills only the missing levels and keeps anything read from the file.
        /// </summary>
        private void InitEmptyMWPersistentDataSettings()
        {
            if (null == MWPersistentData)
            {
                MWPersistentData = new Siemens840evovc();
            }
            if (null == MWPersistentData.VMxMiddlewareData)
            {
                MWPersistentData.VMxMiddlewareData = new VMxMiddlewareData();
            }
            if (null == MWPersistentData.VMxMiddlewareData.StartMode)
            {
                MWPersistentData.VMxMiddlewareData.StartMode = new StartMode();
            }
        }
        #endregion

        #region IMWPersistentDataService Members

        /// <summary>
        /// Duplicates are not checked, so the same pid can be listed twice; RemoveActiveProcess
        /// then removes both.
        /// </summary>
        public bool AddActiveProcess(IVCActiveProcess activeProcess)
        {
            if (null == ActiveProcessList)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access process list!");
                return false;
            }

            // The event thread changes the list while a shutdown's Clean reads it.
            lock (ActiveProcessList)
            {
                ActiveProcessList.Add(activeProcess);
                // Committing inside the lock keeps the file in step with the list; Commit's result
                // is ignored, so true is returned even when the write fails or is suppressed.
                Commit();
            }
            return true;
        }

        public bool RemoveActiveProcess(IVCActiveProcess activeProcess)
        {
            if (null == ActiveProcessList)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access process list!");
                return false;
            }

            lock (ActiveProcessList)
            {
                // Matches by Pid only, so the other fields of the passed process don't matter.
                ActiveProcessList.RemoveAll((item) => item.Pid == activeProcess.Pid);
                Commit();
            }
            return true;
        }

        public bool ClearActiveProcesses()
        {
            if (null == ActiveProcessList)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access process list!");
                return false;
            }

            lock (ActiveProcessList)
            {
                ActiveProcessList.Clear();
                Commit();
            }
            return true;
        }

        public bool SaveStartMode(bool blackbox, string appName, int appPid, int mwPid)
        {
            if (null == MWPersistentData?.VMxMiddlewareData?.StartMode)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access StartMode");
                return false;
            }

            // A null name is stored as "" so the saved value is never null.
            appName = appName ?? "";

            MWPersistentData.VMxMiddlewareData.StartMode.Blackbox = blackbox;
            MWPersistentData.VMxMiddlewareData.StartMode.MWPid = mwPid;
            MWPersistentData.VMxMiddlewareData.StartMode.AppName = appName;
            MWPersistentData.VMxMiddlewareData.StartMode.AppPid = appPid;

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(),
                "Save StartMode in xml: Blackbox=\"{0}\" MWPid=\"{1}\" AppName=\"{2}\" AppPid=\"{3}\"",
                blackbox, mwPid, appName, appPid);

            // Returns the Commit result, so a suppressed commit yields false although the new
            // values are already set in memory.
            return Commit();
        }

        private bool Commit()
        {
            if(SuppressCommit)
            {
                return false;
            }

            // The directory is checked or created first; if that fails, short-circuit evaluation
            // skips the save.
            if (!CheckAndCreateMWPersistentDataDir() || !SaveMWPersistentData())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "could not save middleware persistent data");
                return false;
            }
            return true;
        }


        #endregion
    }
}
