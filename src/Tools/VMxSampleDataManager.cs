/*
 * Keeps the latest value of each sample, keyed by sample type and numeric id, and collects the
 * entries that changed since the last read. SampleDataChanged updates or creates the stored entry
 * and adds it once to the pending change set. It then signals a named auto-reset event so a
 * waiter, possibly in another process, learns that new data is there. GetChangeSetList returns a
 * copy of the pending set and empties it. Both paths run under one static lock shared by all
 * instances, and after Dispose releases the event handle, SampleDataChanged records nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware.Tools
{
    public class VMxSampleDataManager : IMWSampleDataChanged, IMWSampleDataManager, IDisposable
    {
        /// <summary>
        /// Static, so two instances of this class block each other even though their lists are
        /// separate.
        /// </summary>
        private static readonly object _accessLocker = new object();

        #region Private fields
        
        /// <summary>
        /// Stays null if creation fails in InitializeWaitHandle, and is set to null by Dispose;
        /// SampleDataChanged treats null as "do not record".
        /// </summary>
        private EventWaitHandle _waitHandle;
        
        /// <summary>
        /// Holds every entry ever reported, one per (SampleType, UniqueID) pair; entries are
        /// updated in place and never removed.
        /// </summary>
        private readonly List<IVMxSampleDataEntryV1> _elementList;
        /// <summary>
        /// Entries pending since the last GetChangeSetList; these are references to the same
        /// objects held in _elementList.
        /// </summary>
        private readonly IList<IVMxSampleDataEntryV1> _changeSetList;
        /// <summary>
        /// Used by the overload without an id, so every such call for one sample type shares a
        /// single entry.
        /// </summary>
        private const int DEFAULT_COMPONENT_ID = 99;
        #endregion

        #region Constructor

        public VMxSampleDataManager()
        {
            _elementList = new List<IVMxSampleDataEntryV1>();
            _changeSetList = new List<IVMxSampleDataEntryV1>();
            InitializeWaitHandle();
        }

        private void InitializeWaitHandle()
        {
            try
            {
                // Because the event is named, an existing event with this name on the machine is
                // opened rather than created, and other processes using the name get the same
                // signal. Auto-reset means each Set releases one waiter.
                _waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "VMxMiddlewareRefreshComponent");
            }
            catch (System.IO.IOException ioExp)
            {
                // Each failure is only traced, so the constructor still completes, leaving a null
                // handle.
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "System.IO.IOException: {0}", ioExp.Message);
                return;
            }
            catch (UnauthorizedAccessException authException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "UnauthorizedAccessException: {0}", authException.Message);
                return;
            }
            catch (WaitHandleCannotBeOpenedException wHbOpenException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "WaitHandleCannotBeOpenedException: {0}", wHbOpenException.Message);
                return;
            }
            catch (ArgumentException argExp)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", argExp.Message);
                return;
            }
        }
        #endregion

        #region Public member

        /// <summary>
        /// Example: after SampleDataChanged(X, 5) and then SampleDataChanged(X, 7), the result
        /// holds one entry for X with id 99 and value 7. A second call before any further change
        /// returns an empty list.
        /// </summary>
        public IVCResult<IList<IVMxSampleDataEntryV1>> GetChangeSetList()
        {
            if (_changeSetList == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Change list is empty");
                return new VCResult<IList<IVMxSampleDataEntryV1>>();
            }

            IVCResult<IList<IVMxSampleDataEntryV1>> changeList;
            lock (_accessLocker)
            {
                // ToList copies the list before Clear while still under the lock, so the returned
                // list is unaffected by the Clear and later changes go into the next batch.
                changeList = new VCResult<IList<IVMxSampleDataEntryV1>>(_changeSetList.ToList(), true);
                
                _changeSetList.Clear();
            }

            return changeList;
        }

        public void SampleDataChanged(VMxSampleTypeEnum sampleTypeEnum, object value)
        {
            SampleDataChanged(sampleTypeEnum, DEFAULT_COMPONENT_ID, value);
        }

        public void SampleDataChanged(VMxSampleTypeEnum sampleTypeEnum, uint id, object value)
        {
            // Checked before any state changes, so with no event handle the value is not stored at
            // all.
            if (_waitHandle == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Wait handle or access guard is null");
                return;
            }

            if (sampleTypeEnum == VMxSampleTypeEnum.Invalid)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "unknown sample type");
                return;
            }
            
            // The update and the enqueue happen together under the lock, so GetChangeSetList never
            // takes a snapshot between an entry's new value and its addition to the change set.
            lock (_accessLocker)
            {
                var item = UpdateAndGetSampleItem(sampleTypeEnum, id, value);
                if (item == null)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to get Item!");
                    return;
                }

                if (!AddToChangeSetListIfUnknown(item))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to update change list!");
                    return;
                }
            }

            // The signal is sent outside the lock and after the entry is already in the change
            // set, so a woken reader finds the change.
            try
            {
                // Dispose on another thread can close the handle after the null check above (caught
                // below) or clear the field (read once here).
                _waitHandle?.Set();
            }
            catch (ObjectDisposedException odExp)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Exception -> ObjectDisposedException: {0}", odExp.ToString());
            }
        }

        #endregion

        #region Private member

        private IVMxSampleDataEntryV1 UpdateAndGetSampleItem(VMxSampleTypeEnum sampleType, uint id, object value)
        {
            if(_elementList == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Reference list or oa Station is null");
                return null;
            }

            if (sampleType == VMxSampleTypeEnum.Invalid)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Unknown sample data received");
                return null;
            }

            // Linear search in which the pair of sample type and id identifies an entry.
            var entry = _elementList.FirstOrDefault(x => x.SampleType == sampleType && x.UniqueID == id);

            if (entry == null)
            {
                var newEntry = new MWSampleDataEntry
                {
                    SampleType = sampleType,
                    UniqueID = id,
                    Value = value
                };

                _elementList.Add(newEntry);

                return newEntry;
            }

            // The existing entry is overwritten, so only the latest value is kept and values set
            // between two reads are lost.
            entry.Value = value;

            return entry;
        }

        private bool AddToChangeSetListIfUnknown(IVMxSampleDataEntryV1 entry)
        {
            if (_changeSetList == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Change List is invalid");
                return false;
            }

            // An entry already pending is not added again, so repeated changes before a read yield
            // one entry in the change set.
            if (!_changeSetList.Contains(entry))
            {
                _changeSetList.Add(entry);
                return true;
            }

            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Setting the field to null makes later SampleDataChanged calls stop at their null
            // check.
            if (disposing && _waitHandle != null)
            {
                _waitHandle.Dispose();
                _waitHandle = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
