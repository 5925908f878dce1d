using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The project service's access to the .vcp compound file: VMxVCPHelperImpl over a
    /// compound-file helper of its own. The helper keeps one file open between its Open and
    /// Close calls, so the calls are made one at a time.
    /// </summary>
    public class VMxVCPHelper : IMWVCPHelper
    {
        private readonly IMWVCPHelper _vcpHelperImpl;
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxVCPHelper"/> class.
        /// </summary>
        public VMxVCPHelper()
        {
            _vcpHelperImpl = new VMxVCPHelperImpl(new VCCompoundFileHelper());
        }

        /// <summary>
        /// Reads the stream dataStream of the storage SVCC/subStorage as text.
        /// </summary>
        public IVCResult<string> GetSVCCSubDataFromVCP(string pathVCP, string subStorage, string dataStream)
        {
            lock (_lock)
            {
                return _vcpHelperImpl.GetSVCCSubDataFromVCP(pathVCP, subStorage, dataStream);
            }
        }

        /// <summary>
        /// Writes text to the stream dataStream of the storage SVCC/subStorage.
        /// </summary>
        public bool WriteSVCCSubDataToVCP(string pathVCP, string subStorage, string dataStream, string ioSimulationData)
        {
            lock (_lock)
            {
                return _vcpHelperImpl.WriteSVCCSubDataToVCP(pathVCP, subStorage, dataStream, ioSimulationData);
            }
        }

        /// <summary>
        /// Reads the backend family and version stored in the project file.
        /// </summary>
        public IVCResult<IVMxBackendIdentityV1> GetBackendIdentityFromVCP(string pathVCP)
        {
            lock (_lock)
            {
                return _vcpHelperImpl.GetBackendIdentityFromVCP(pathVCP);
            }
        }

        /// <summary>
        /// Writes the backend family and version to the project file.
        /// </summary>
        public bool WriteBackendIdentityToVCP(string pathVCP, IVMxBackendIdentityV1 backendId)
        {
            lock (_lock)
            {
                return _vcpHelperImpl.WriteBackendIdentityToVCP(pathVCP, backendId);
            }
        }

        /// <summary>
        /// Reads the display version stored in the project file.
        /// </summary>
        public IVCResult<string> GetDisplayVersionFromVCP(string pathVCP)
        {
            lock (_lock)
            {
                return _vcpHelperImpl.GetDisplayVersionFromVCP(pathVCP);
            }
        }

        /// <summary>
        /// Writes the display version to the project file.
        /// </summary>
        public bool WriteDisplayVersionToVCP(string pathVCP, string displayVersion)
        {
            lock (_lock)
            {
                return _vcpHelperImpl.WriteDisplayVersionToVCP(pathVCP, displayVersion);
            }
        }
    }
}
