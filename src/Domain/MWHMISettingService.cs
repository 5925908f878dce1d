using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware.Domain
{
    /// <summary>
    /// The HMI setting service that MWServiceProvider hands out as HMISettingService. No caller
    /// asks it for anything yet; it keeps the service provider it was built with.
    /// </summary>
    public class MWHMISettingService : IMWHMISettingService
    {
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MWHMISettingService"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider that owns this service</param>
        public MWHMISettingService(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
    }
}
