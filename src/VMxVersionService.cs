using System;
using System.ServiceModel;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// get version information
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, IgnoreExtensionDataObject = true)]
    [MWErrorBehaviorAttribute(typeof(MWServiceErrorHandler))]
    internal class VMxVersionService : IVMxVersionServiceV1
    {
        /// <summary>
        /// read version information from VMx version xml file
        /// </summary>
        /// <param name="xmlFilePath">path to VMx version xml file</param>
        /// <returns>parse result with version element</returns>
        public IVCResult<IVMxVersionElementV1> ReadVersions(string xmlFilePath)
        {
            // A new parser per call, so calls share no parser state.
            var parser = new VMxVersionXmlParser();
            var parseResult = parser.Parse(xmlFilePath);
            // On failure the caller gets an empty, unsuccessful result and the failing path is
            // traced.
            if (!parseResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to parse {0}!", xmlFilePath);
                return new VCResult<IVMxVersionElementV1>();
            }

            // The parser's own result goes back unchanged on success.
            return parseResult;
        }
    }
}
