using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Traces every exception that escapes a WCF service operation. The fault sent to the client
    /// is left as WCF builds it, and the session is not kept alive on its behalf.
    /// </summary>
    public class MWServiceErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Traces the exception; returns false so WCF still aborts the session as usual.
        /// </summary>
        /// <param name="error">The exception thrown by the service operation</param>
        /// <returns>Always false</returns>
        public bool HandleError(Exception error)
        {
            VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Unhandled exception in service operation: {0}", error?.ToString());
            return false;
        }

        /// <summary>
        /// Leaves the fault message unchanged.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }
}
