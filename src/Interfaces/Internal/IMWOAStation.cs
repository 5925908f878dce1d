using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The middleware's own entries ("SVCC") in the OA data dictionary, which OA clients read.
    /// Each setter returns <c>false</c> if the entry cannot be written.
    /// </summary>
    public interface IMWOAStation
    {
        /// <summary>
        /// Writes the occurred events into the event container.
        /// </summary>
        /// <param name="events">The event ids.</param>
        bool SetEvents(IEnumerable<ulong> events);

        /// <summary>
        /// Writes the value of a WriteNumericValue command.
        /// </summary>
        /// <param name="numericValue">The value.</param>
        bool SetWriteNumericDataValue(ulong numericValue);

        /// <summary>
        /// Writes whether OA clients have registered events.
        /// </summary>
        /// <param name="boolValue">The flag.</param>
        bool SetHasRegisteredEvents(bool boolValue);

        /// <summary>
        /// Writes the machine (session) state.
        /// </summary>
        /// <param name="sessionState">The state.</param>
        bool SetMachineState(MWMachineStateEnum sessionState);

        /// <summary>
        /// Writes whether engineering is enabled.
        /// </summary>
        /// <param name="engineeringEnabled">The flag.</param>
        bool SetEngineeringEnabledValue(bool engineeringEnabled);
    }
}
