using System.Collections.Generic;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Collects the changed monitoring values for the clients.
    /// </summary>
    public interface IMWSampleDataManager
    {
        /// <summary>
        /// Samples changed since the last call.
        /// </summary>
        IVCResult<IList<IVMxSampleDataEntryV1>> GetChangeSetList();
    }
}
