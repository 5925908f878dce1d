using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Service behavior that adds one instance of the given IErrorHandler type to every channel
    /// dispatcher of the service host, e.g. [MWErrorBehavior(typeof(MWServiceErrorHandler))].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MWErrorBehaviorAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MWErrorBehaviorAttribute"/> class.
        /// </summary>
        /// <param name="errorHandlerType">A type with a public parameterless constructor that implements IErrorHandler</param>
        public MWErrorBehaviorAttribute(Type errorHandlerType)
        {
            ErrorHandlerType = errorHandlerType;
        }

        /// <summary>
        /// Gets the error handler type.
        /// </summary>
        public Type ErrorHandlerType { get; private set; }

        /// <summary>
        /// Nothing to check.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// No binding parameters are needed.
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Adds one error handler instance to every channel dispatcher. A type that is not an
        /// IErrorHandler is traced and adds nothing.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            IErrorHandler errorHandler = null;
            if (ErrorHandlerType != null && typeof(IErrorHandler).IsAssignableFrom(ErrorHandlerType))
            {
                errorHandler = (IErrorHandler)Activator.CreateInstance(ErrorHandlerType);
            }

            if (errorHandler == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No error handler added: \"{0}\" is no IErrorHandler!", ErrorHandlerType);
                return;
            }

            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                if (channelDispatcher != null)
                {
                    channelDispatcher.ErrorHandlers.Add(errorHandler);
                }
            }
        }
    }
}
