/*
 * Holds shared constants: the stream buffer and pipe sizes, the pipe name, the names of dictionary
 * entries such as last error, session state and registered events, and the OA interface version.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    internal class VMxOADefinitions
    {
        public const int StreamBuffSize = 1024;

        public const int PipeSize = 1024;

        public const string PipeName = "SVCCOaPipe";

        public const string LastErrorEntryName = "LastError";

        public const string SessionStateEntryName = "SessionState";

        public const string EventContainerDictionaryEntryName = "EventContainer";

        public const string LastAddedVariableDictionaryEntryName = "LastAddedVariable";

        public const string WriteNumericDataValueDictionaryEntryName = "WriteNumericDataValue";

        public const string HasRegisteredEventsEntryName = "HasRegisteredEvents";

        public const string AvailableHMIResolutionNamesEntryName = "AvailableHMIResolutionNames";

        public const string AvailableHMIResolutionValuesEntryName = "AvailableHMIResolutionValues";

        public const string DefaultHMIResolutionValueEntryName = "DefaultHMIResolutionValue";

        public const string EngineeringEnabledEntryName = "EngineeringEnabled";

        /// <summary>
        /// Together with the minor value below, this gives interface version 1.0.
        /// </summary>
        public const int OAInterfaceMajorVersion = 1;

        public const int OAInterfaceMinorVersion = 0;
    }
}
