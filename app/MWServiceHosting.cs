using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Hosts each WCF service singleton of the service provider over net.tcp, at the base address plus
    /// the name of its contract. Mono cannot share one port between hosts, so the n-th service in the
    /// order below listens on the base port plus n.
    /// </summary>
    public sealed class MWServiceHosting : IDisposable
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

        public MWServiceHosting(MWServiceProvider serviceProvider, string baseAddress)
        {
            Host(serviceProvider.StateOperationManager, typeof(IVMxStateOperationManagerV1), baseAddress);
            Host(serviceProvider.BackendService, typeof(IVMxBackendServiceV1), baseAddress);
            Host(serviceProvider.ComponentService, typeof(IVMxComponentServiceV1), baseAddress);
            Host(serviceProvider.ErrorService, typeof(IVMxErrorServiceV1), baseAddress);
            Host(serviceProvider.EventService, typeof(IVMxEventServiceV1), baseAddress);
            Host(serviceProvider.LicenseService, typeof(IVMxLicenseServiceV1), baseAddress);
            Host(serviceProvider.ProjectService, typeof(IVMxProjectServiceV1), baseAddress);
            Host(serviceProvider.OACommandService, typeof(IVMxOACommandServiceV1), baseAddress);
            Host(serviceProvider.DataDictionaryAccessService, typeof(IVMxOADataDictionaryAccessServiceV1), baseAddress);
            Host(serviceProvider.VersionService, typeof(IVMxVersionServiceV1), baseAddress);
            Host(serviceProvider.RealtimeEventService, typeof(IVMxRealtimeEventServiceV1), baseAddress);
            Host(serviceProvider.ApplicationSettingsService, typeof(IVMxApplicationSettingsServiceV1), baseAddress);
        }

        /// <summary>
        /// The binding that servers and clients of these services use.
        /// </summary>
        public static NetTcpBinding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.None);
        }

        private void Host(object service, Type contract, string baseAddress)
        {
            UriBuilder address = new UriBuilder(new Uri(new Uri(baseAddress), contract.Name));
            address.Port += _hosts.Count;
            ServiceHost host = new ServiceHost(service, address.Uri);
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            // Mono's host takes no service behaviour from attributes but ServiceBehavior, so the
            // others (the error behaviour) are added here.
            foreach (IServiceBehavior behavior in service.GetType().GetCustomAttributes(true).OfType<IServiceBehavior>())
            {
                if (!host.Description.Behaviors.Contains(behavior.GetType()))
                {
                    host.Description.Behaviors.Add(behavior);
                }
            }
            MWKnownTypesBehavior.Apply(host.AddServiceEndpoint(contract, CreateBinding(), string.Empty));
            host.Open();
            _hosts.Add(host);
        }

        public void Dispose()
        {
            foreach (ServiceHost host in _hosts)
            {
                host.Close();
            }
            _hosts.Clear();
        }
    }
}
