/*
 * Wraps a single controller event as a serializable data contract so it can travel as event
 * arguments, with VMxEvent declared as the concrete type the serializer may meet in the Event
 * member.
 */
using System.Runtime.Serialization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using System.Globalization;

namespace Siemens.VirtualPlatform.Middleware
{
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxEventArgs")]
    [KnownType(typeof(VMxEvent))]
    public class VMxEventArgs : IVMxEventArgsV1
    {
        #region Constructors
        public VMxEventArgs()
        { }

        public VMxEventArgs(IVMxEventV1 eventData)
        {
            Event = eventData;
        }
        #endregion // Constructors

        #region DataMembers

        [DataMember]
        public IVMxEventV1 Event { get; set; }

        #endregion

        /// <summary>
        /// Converts the instance to a human readable string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Embeds the event's own ToString text, and string.Format renders a null Event as
            // empty, giving "VMxEventArgs: Event=".
            return string.Format(CultureInfo.InvariantCulture, "VMxEventArgs: Event={0}", Event);
        }
    }
}
