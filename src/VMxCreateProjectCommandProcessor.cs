using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// This class builds a two-step command stack that creates a project file from a template. If a
    /// step fails, the processor runs rollback.
    /// </summary>
    public class VMxCreateProjectCommandProcessor
    {
        /// <summary>
        /// Project service
        /// </summary>
        private readonly IVMxProjectServiceV1 _projectService;

        /// <summary>
        /// Command processor
        /// </summary>
        private readonly VMxCommandProcessor _theCommandProcessor;

        /// <summary>
        /// Data which are needed to create a project.
        /// </summary>
        private VMxCreateProjectCommandData _theCommandData;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projectService">project service</param>
        /// <param name="projectFilePath">path of an empty .vcp file which is used to store project data</param>
        /// <param name="backendIdentity">backend identity</param>
        /// <param name="templateFilePath">template file path</param>
        /// <param name="displayVersion">backend display version</param>
        public VMxCreateProjectCommandProcessor(IVMxProjectServiceV1 projectService, string projectFilePath, IVMxBackendIdentityV1 backendIdentity, string templateFilePath, string displayVersion)
        {
            _projectService = projectService;
            _theCommandProcessor = new VMxCommandProcessor();
            _theCommandData = new VMxCreateProjectCommandData
            {
                ProjectFilePath = projectFilePath,
                BackendIdentity = backendIdentity,
                TemplateFilePath = templateFilePath,
                DisplayVersion = displayVersion
            };

            // The stack is built once in the constructor, so every Execute call runs the same
            // command instances against the same shared data object.
            CreateCommandStack();
        }

        /// <summary>
        /// Execution of command processor
        /// </summary>
        /// <returns>true if execution was successfull, false otherwise</returns>
        public bool Execute()
        {
            // The command processor is readonly and set in the constructor, so this check only
            // guards against a failure during construction.
            if (_theCommandProcessor == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command processor!");
                return false;
            }

            // A false result here means rollback has already run, including deleting the project
            // file if it exists.
            if (!_theCommandProcessor.Execute())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Execute failed!");
                return false;
            }

            // Project saved successfully
            return true;
        }

        /// <summary>
        /// Create command stack
        /// </summary>
        private void CreateCommandStack()
        {
            // The prepare command is added first so that the paths are validated before any file
            // is copied.
            if (_theCommandProcessor == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command processor!");
                return;
            }

            // Add command: prepare command
            _theCommandProcessor.AddCommand(new VMxCreateProjectPrepareCommand(_theCommandData));

            // Add command: create project file command
            _theCommandProcessor.AddCommand(new VMxCreateProjectCreateCommand(_projectService, _theCommandData));
        }
    }
}
