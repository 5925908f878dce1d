/*
 * Reads a single controller's raw event word from the data dictionary. The value is read as an
 * unsigned 64-bit integer from the catalog entry named by the component and the fixed "Events"
 * entry name.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Event manager source.
    /// </summary>
    internal class VMxOAEventManagerSource
    {
        private readonly string _componentName;
        private readonly IMWOADataDictionaryAccessService _dataDictionaryAccessService;
        /// <summary>
        /// This entry name is the same for every source, so sources differ only by component name.
        /// </summary>
        private readonly string _catalogEntryName = "Events";

        public VMxOAEventManagerSource(string componentName, IMWOADataDictionaryAccessService dataDictionaryAccessService)
        {
            _componentName = componentName;
            _dataDictionaryAccessService = dataDictionaryAccessService;
        }

        public string ComponentName => _componentName;

        /// <summary>
        /// Function used to read the event value.
        /// </summary>
        /// <returns>The VC result</returns>
        public IVCResult<ulong> ReadEvent()
        {
            // On any failure, this newly created result is returned rather than the service's own
            // result.
            var result = new VCResult<ulong>();
            if (_dataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return result;
            }

            // On success, the service result is returned as-is, and its Value holds the bit mask
            // decoded by the manager.
            IVCResult<ulong> readEventResult = _dataDictionaryAccessService.GetUInteger_64Bit(_componentName, _catalogEntryName);

            if (!readEventResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read event value at catalog {0}!", _componentName);
                return result;
            }
            return readEventResult;
        }
    }
}
