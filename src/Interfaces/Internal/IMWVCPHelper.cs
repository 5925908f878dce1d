using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Reads and writes the middleware's streams of a project file (.vcp, a compound file).
    /// </summary>
    public interface IMWVCPHelper
    {
        /// <summary>
        /// Text of the stream dataStream of the storage SVCC/subStorage.
        /// </summary>
        IVCResult<string> GetSVCCSubDataFromVCP(string pathVCP, string subStorage, string dataStream);

        /// <summary>
        /// Writes the text into the stream dataStream of the storage SVCC/subStorage.
        /// </summary>
        bool WriteSVCCSubDataToVCP(string pathVCP, string subStorage, string dataStream, string ioSimulationData);

        /// <summary>
        /// Backend identity stored in the project file.
        /// </summary>
        IVCResult<IVMxBackendIdentityV1> GetBackendIdentityFromVCP(string pathVCP);

        /// <summary>
        /// Writes the backend identity into the project file.
        /// </summary>
        bool WriteBackendIdentityToVCP(string pathVCP, IVMxBackendIdentityV1 backendId);

        /// <summary>
        /// Display version stored in the project file.
        /// </summary>
        IVCResult<string> GetDisplayVersionFromVCP(string pathVCP);

        /// <summary>
        /// Writes the display version into the project file.
        /// </summary>
        bool WriteDisplayVersionToVCP(string pathVCP, string displayVersion);
    }
}
