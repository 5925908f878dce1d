/*
 * Parses the three string parameters of a read-numeric-value command and offers the two service
 * calls the command needs afterwards. The constructor reads the entry name, catalog name and data
 * type in that order and stores the outcome in Result, whose Value is a detail code for success,
 * invalid parameter or internal error. Callers must check Result before using the properties,
 * because parsing stops at the first bad parameter. Both public methods go through the shared
 * service provider and report a missing service as a failed result or false.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Handles commands
    /// </summary>
    internal class VMxOAReadNumericValueCommandTool
    {
        /// <summary>
        /// May be null; both public methods check it before use.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// Created in the constructor before ReadParameter runs, because ReadParameter reads every
        /// parameter through it.
        /// </summary>
        protected VMxOACommandTools _commandTools;

        public string EntryName { get; private set; }
        public string CatalogName { get; private set; }
        public string DataType { get; private set; }

        /// <summary>
        /// Set once by the constructor. Succeeded tells whether all three parameters were read, and
        /// Value is the detail code the command sends back on failure.
        /// </summary>
        public IVCResult<string> Result { get; protected set; }


        public VMxOAReadNumericValueCommandTool(IMWServiceProvider serviceProvider, command receivedCommand)
        {
            _serviceProvider = serviceProvider;
            _commandTools = new VMxOACommandTools();

            // Must come after _commandTools is created.
            Result = ReadParameter(receivedCommand);
        }

        public IVCResult<string> GetComponentNameForCatalogName(string catalogName)
        {
            // The null-conditional covers both a missing provider and a missing catalog service
            // with one test.
            if (_serviceProvider?.OACatalogInfoService == null)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<string>();
            }

            return _serviceProvider.OACatalogInfoService.GetComponentName(catalogName);
        }

        public bool SendPerformCommand(string command, string componentName, string entryName, string dataType)
        {
            if ((_serviceProvider == null) || (_serviceProvider.ComponentService == null))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access component service!");
                return false;
            }

            // A new perform tool is built around the component service for each call, and its
            // boolean is returned unchanged.
            MWPerformCommandTool performCommandTool = new MWPerformCommandTool(_serviceProvider.ComponentService);
            return performCommandTool.SendPerformCommand(command, componentName, entryName, dataType);
        }

        /// <summary>
        /// Read parameter from command
        /// </summary>
        private IVCResult<string> ReadParameter(command receivedCommand)
        {
            if (_commandTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command tools!");
                // Reported as an internal error, because the missing helper is not caused by the
                // caller's input.
                return new VCResult<string>("VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
            }

            // read first parameter (entryName)
            var result = _commandTools.CheckAndGetStringCommandParameter(receivedCommand, 0,
                "VC_OA_CMD_PARAM_ENTRYNAME");
            // Any unreadable parameter ends parsing with invalid parameter. For example, if the
            // catalog name at position 1 fails, EntryName stays set while CatalogName and DataType
            // remain null.
            if (!result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read parameter entry name!");
                return new VCResult<string>("VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
            }
            EntryName = result.Value;

            // read second parameter (catalogName)
            result = _commandTools.CheckAndGetStringCommandParameter(receivedCommand, 1,
                "VC_OA_CMD_PARAM_CATALOGNAME");
            if (!result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read parameter catalog name!");
                return new VCResult<string>("VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
            }
            CatalogName = result.Value;

            // read third parameter (type)
            result = _commandTools.CheckAndGetStringCommandParameter(receivedCommand, 2, "VC_OA_CMD_PARAM_TYPE");
            if (!result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read parameter type!");
                return new VCResult<string>("VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
            }
            DataType = result.Value;

            // Reached only when all three parameters were read.
            return new VCResult<string>("VC_CMD_RET_SUCCESS", true);
        }
    }

}
