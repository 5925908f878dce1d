/*
 * Carries one controller event to subscribers as a serializable data contract: a controller id, an
 * event type, two unsigned parameters and a silent flag. All five values are data members with
 * public setters, and the three constructors differ only in which values they take. ToString
 * renders every value on one invariant-culture line for tracing.
 */
using System;
using System.Runtime.Serialization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using System.Globalization;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The contract name is fixed here, so renaming the class leaves the serialized name alone
    /// while renaming a property would change it; VCResult&lt;int&gt; is declared as a known type
    /// for the serializer.
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxEvent")]
    [KnownType(typeof(VCResult<int>))]
    public class VMxEvent : IVMxEventV1
    {
        #region Constructors
        public VMxEvent()
        {
            // An event made this way reports a ControllerModeChange for controller 0 with both
            // parameters 0 until its properties are set.
            ControllerId = 0;
            EventType = VMxEventTypeEnum.ControllerModeChange;
            IsSilent = false;
            LParam = 0;
            WParam = 0;
        }

        /// <summary>
        /// Events made with this overload are never silent.
        /// </summary>
        public VMxEvent(uint controllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam)
        {
            ControllerId = controllerId;
            EventType = eventType;
            IsSilent = false;
            LParam = lParam;
            WParam = wParam;
        }

        public VMxEvent(uint controllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
        {
            ControllerId = controllerId;
            EventType = eventType;
            IsSilent = silent;
            LParam = lParam;
            WParam = wParam;
        }
        #endregion // Constructors

        #region DataMembers

        [DataMember]
        public uint ControllerId { get; set; }

        [DataMember]
        public VMxEventTypeEnum EventType { get; set; }

        /// <summary>
        /// Tells the subscriber that this event should not cause any action
        /// </summary>
        [DataMember]
        public bool IsSilent { get; set; }

        [DataMember]
        public uint LParam { get; set; }

        [DataMember]
        public uint WParam { get; set; }
        #endregion

        public override string ToString()
        {
            // Prints the enum and flag by name, so controller 2 with default values gives
            // "VMxEvent: ControllerId=2, Type=ControllerModeChange, IsSilent=False, LParam=0,
            // WParam=0".
            return string.Format(CultureInfo.InvariantCulture, 
                "VMxEvent: " +
                "ControllerId={0}, " +
                "Type={1}, " +
                "IsSilent={2}, " +
                "LParam={3}, " +
                "WParam={4}",
                ControllerId, 
                EventType.ToString(),
                IsSilent.ToString(),
                LParam,
                WParam);
        }


    }
}
