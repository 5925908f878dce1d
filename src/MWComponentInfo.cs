/*
 * Holds the configuration and runtime state of one component: its name, id, path, load order,
 * timeout and scheduling flags. Setting Status stores the value and, when a change handler was
 * given, reports it as a status sample keyed by the component's Id. ToString renders every value
 * with invariant culture so trace output does not depend on locale.
 */
using System.Globalization;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWComponentInfo : IMWComponentInfo
    {

        #region Private members

        /// <summary>
        /// Backing field for Status; the constructor writes it directly, so the initial Shut value
        /// is not reported to the handler.
        /// </summary>
        private VMxComponentStatusEnum _status;
        /// <summary>
        /// May be null, in which case Status changes are stored without being reported.
        /// </summary>
        private readonly IMWSampleDataChanged _sampleDataChangeHandler;

        #endregion


        #region IMWComponentInfo Members

        public string Name
        {
            get;
            set;
        }

        public uint Id
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public int LoadOrder
        {
            get;
            set;
        }

        public uint Timeout
        {
            get;
            set;
        }

        public bool IsScheduleEnabled
        {
            get;
            set;
        }

        public VMxComponentStatusEnum Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // The sample uses the Id current at the time of the set, and the enum is sent as
                // its integer value.
                _sampleDataChangeHandler?.SampleDataChanged(VMxSampleTypeEnum.Status, Id, (int)value);
            }
        }

        public bool IsScheduled
        {
            get;
            set;
        }

        /// <summary>
        /// Only a positive load order makes a component usable; the default 0 or any negative value
        /// does not.
        /// </summary>
        public bool IsUsable => LoadOrder > 0;

        #endregion


        #region functions

        public MWComponentInfo(IMWSampleDataChanged sampleDataChangeHandler)
        {
            _sampleDataChangeHandler = sampleDataChangeHandler;
            Name = "???";
            Id = 0;
            Path = ".";
            LoadOrder = 0;
            IsScheduleEnabled = true;
            _status = VMxComponentStatusEnum.Shut;
            IsScheduled = false;
            Timeout = 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Name: {0}, Id: {1}, Image: {2}, LoadOrder: {3}, IsScheduleEnabled: {4}, IsScheduled: {5}, IsUsable: {6}, Timeout: {7}, ErrorOccurred: {8}",
                              Name, Id, Path, LoadOrder, IsScheduleEnabled, IsScheduled, IsUsable, Timeout, Status);
        }

        #endregion
    }
}
