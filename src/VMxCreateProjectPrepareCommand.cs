using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Command to prepare project creation.
    /// </summary>
    internal class VMxCreateProjectPrepareCommand : IMWCommand
    {
        /// <summary>
        /// Operation data
        /// </summary>
        private readonly VMxCreateProjectCommandData _commandData;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandData">command data</param>
        public VMxCreateProjectPrepareCommand(VMxCreateProjectCommandData commandData)
        {
            _commandData = commandData;
        }

        /// <summary>
        /// Execute project prepare command.
        /// </summary>
        /// <returns>true if no error occurred, false otherwise</returns>
        public bool Execute()
        {
            if (_commandData == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command data!");
                return false;
            }

            // Check project file path
            if (string.IsNullOrWhiteSpace(_commandData.ProjectFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Project path is not valid!");
                return false;
            }

            // Check template file path
            if (string.IsNullOrWhiteSpace(_commandData.TemplateFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Project path is not valid!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrogressive execution does not make sense for this command.
        /// </summary>
        /// <returns>always returns false</returns>
        public bool ExecuteRetrogressive()
        {
            // Returns false, which the processor only logs as a rollback failure; since nothing
            // was changed, this does no harm.
            return false;
        }
    }
}
