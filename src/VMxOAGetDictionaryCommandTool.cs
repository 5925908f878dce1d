/*
 * Reads the entry name from parameter 0 of a received command at construction time and keeps the
 * outcome for the caller. Result carries a return-details code and a success flag, and EntryName
 * is filled only when the parameter could be read.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// This class helps to process an incoming command.
    /// It checks and converts parameter. 
    /// </summary>
    internal class VMxOAGetDictionaryCommandTool
    {
        private VMxOACommandTools commandTools;

        /// <summary>
        /// Constructor
        /// It parses the received command
        /// </summary>
        /// <param name="receivedCommand"></param>
        public VMxOAGetDictionaryCommandTool(command receivedCommand)
        {
            this.commandTools = new VMxOACommandTools();
                // Parsing happens in the constructor, so Result is set once construction returns,
                // and callers check it before using EntryName.
                this.Result = this.ReadParameter(receivedCommand);            
        }

        /// <summary>
        /// Stays null when reading the parameter failed.
        /// </summary>
        public string EntryName { get; private set; }
        public IVCResult<string> Result { get; protected set; }
        
        private IVCResult<string> ReadParameter(command receivedCommand)
        {
            if (this.commandTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command tools!");
                return new VCResult<string>("VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
            }
            // Parameter 0 must be a string with the entry-name parameter name. Any failure from
            // the tools is reported as an invalid parameter, whatever details the tools returned.
            IVCResult<string> entryNameResult = this.commandTools.CheckAndGetStringCommandParameter(receivedCommand, 0, "VC_OA_CMD_PARAM_ENTRYNAME");
            if (!entryNameResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read parameter entry name!");
                return new VCResult<string>("VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
            }

            this.EntryName = entryNameResult.Value;

            return new VCResult<string>("VC_CMD_RET_SUCCESS", true);
        }

    }
}
