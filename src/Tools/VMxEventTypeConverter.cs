/*
 * Maps an event name string to its VMxEventTypeEnum value through one switch over exact,
 * case-sensitive string literals. Several names differ from the enum member they map to, so
 * Enum.Parse on the name or a comparison with the member's ToString would not give the same
 * result; this table is the mapping. Any input not listed falls through to Unknown rather than
 * throwing.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware.Tools
{
    /// <summary>
    /// Holds no state, so it needs no setup and can be called from any thread.
    /// </summary>
    public static class VMxEventTypeConverter
    {
        /// <summary>
        /// Returns the member for a known name and Unknown for anything else, including null, an
        /// empty string or a name that differs only in letter case. For example, "BootFinished"
        /// gives MiddlewareBootFinished, but "bootfinished" gives Unknown.
        /// </summary>
        public static VMxEventTypeEnum GetEventEnumByName(string eventName)
        {
            // The switch has no default branch, so this starting value is what unmatched names
            // come back as.
            var result = VMxEventTypeEnum.Unknown;

            // A switch on a null string matches no case label and throws nothing, so null also
            // ends as Unknown.
            switch (eventName)
            {
                // The name carries an "Event" suffix that the enum member drops, and the prefix is
                // cased differently (Ncu against NCU).
                case "NcuRebootEvent":
                    result = VMxEventTypeEnum.NCUReboot;
                    break;

                case "NCKReboot":
                    result = VMxEventTypeEnum.NCKReboot;
                    break;

                case "MainApplicationLoad":
                    result = VMxEventTypeEnum.MainApplicationLoad;
                    break;

                case "MainApplicationLoaded":
                    result = VMxEventTypeEnum.MainApplicationLoaded;
                    break;

                case "MainApplicationClosed":
                    result = VMxEventTypeEnum.MainApplicationClosed;
                    break;

                case "ErrorOccurred":
                    result = VMxEventTypeEnum.ErrorOccurred;
                    break;

                case "ExternalWindowEmbedded":
                    result = VMxEventTypeEnum.ExternalWindowEmbedded;
                    break;

                case "ProjectLoaded":
                    result = VMxEventTypeEnum.ProjectLoaded;
                    break;

                case "ProjectClosed":
                    result = VMxEventTypeEnum.ProjectClosed;
                    break;

                case "MainApplicationClosing":
                    result = VMxEventTypeEnum.MainApplicationClosing;
                    break;

                // Same pattern as the reboot case: the "Event" suffix is not part of the enum
                // member.
                case "VCGuiCommandEvent":
                    result = VMxEventTypeEnum.VCGuiCommand;
                    break;

                case "VCPageLoaded":
                    result = VMxEventTypeEnum.VCPageLoaded;
                    break;

                // Preview and non-preview names are separate cases that map to separate members,
                // so a caller that wants both must handle both values.
                case "PreviewProjectFileLoaded":
                    result = VMxEventTypeEnum.PreviewProjectFileLoaded;
                    break;

                case "ProjectFileLoaded":
                    result = VMxEventTypeEnum.ProjectFileLoaded;
                    break;

                case "PreviewProjectFileSaved":
                    result = VMxEventTypeEnum.PreviewProjectFileSaved;
                    break;

                case "ProjectFileSaved":
                    result = VMxEventTypeEnum.ProjectFileSaved;
                    break;
                    
                case "ProcessCreated":
                    result = VMxEventTypeEnum.ProcessCreated;
                    break;

                case "ProcessRemoved":
                    result = VMxEventTypeEnum.ProcessRemoved;
                    break;

                case "SchedulingCycleDone":
                    result = VMxEventTypeEnum.SchedulingCycleDone;
                    break;

                case "SchedulingComponentCycleDone":
                    result = VMxEventTypeEnum.SchedulingComponentCycleDone;
                    break;

                case "SchedulingStopRequested":
                    result = VMxEventTypeEnum.SchedulingStopRequested;
                    break;

                // The boot and shutdown names have no prefix here but map to members prefixed with
                // Middleware, and the same holds for "BootStart" further down.
                case "BootFinished":
                    result = VMxEventTypeEnum.MiddlewareBootFinished;
                    break;

                case "ShutdownFinished":
                    result = VMxEventTypeEnum.MiddlewareShutdownFinished;
                    break;

                case "SchedulingCycleStart":
                    result = VMxEventTypeEnum.SchedulingCycleStart;
                    break;

                case "SchedulingPaused":
                    result = VMxEventTypeEnum.SchedulingPaused;
                    break;

                case "ErrorOccurredComponentApi":
                    result = VMxEventTypeEnum.ErrorOccurredComponentApi;
                    break;

                case "ErrorOccurredLoadApplication":
                    result = VMxEventTypeEnum.ErrorOccurredLoadApplication;
                    break;

                case "PreviewOADataDictionaryChange":
                    result = VMxEventTypeEnum.PreviewOADataDictionaryChange;
                    break;

                case "OADataDictionaryChange":
                    result = VMxEventTypeEnum.OADataDictionaryChange;
                    break;

                // Name and member differ here: "Changed" becomes "ChangeEvent".
                case "PLCLEDChanged":
                    result = VMxEventTypeEnum.PLCLEDChangeEvent;
                    break;

                case "PLCStateNeedToBeModified":
                    result = VMxEventTypeEnum.PLCStateNeedToBeModified;
                    break;

                case "ComponentsJoined":
                    result = VMxEventTypeEnum.ComponentsJoined;
                    break;

                case "ComponentsDisowned":
                    result = VMxEventTypeEnum.ComponentsDisowned;
                    break;

                case "OAClientConnected":
                    result = VMxEventTypeEnum.OAClientConnected;
                    break;

                case "PreviewOAClientDisconnect":
                    result = VMxEventTypeEnum.PreviewOAClientDisconnect;
                    break;

                case "PreviewProjectClosed":
                    result = VMxEventTypeEnum.PreviewProjectClosed;
                    break;

                case "BootStart":
                    result = VMxEventTypeEnum.MiddlewareBootStart;
                    break;

                case "SchedulingStart":
                    result = VMxEventTypeEnum.SchedulingStart;
                    break;

                case "SchedulingStop":
                    result = VMxEventTypeEnum.SchedulingStop;
                    break;

                // "StateChange" maps to VMxStateChanged, and "Unlicensed" below maps to UnLicensed
                // with a capital L, so neither name can be derived from its member name.
                case "StateChange":
                    result = VMxEventTypeEnum.VMxStateChanged;
                    break;

                case "Unlicensed":
                    result = VMxEventTypeEnum.UnLicensed;
                    break;
                
                case "JoblistRegistered":
                    result = VMxEventTypeEnum.JoblistRegistered;
                    break;
            }

            // Always a defined member; callers detect an unrecognized name by comparing the result
            // with Unknown.
            return result;
        }
    }
}
