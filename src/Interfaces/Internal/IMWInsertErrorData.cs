using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Stores data that goes with an error and hands out a ticket for it.
    /// </summary>
    public interface IMWInsertErrorData
    {
        /// <summary>
        /// Stores the given data; the value of the result is its ticket id.
        /// </summary>
        IVCResult<uint> InsertErrorData(object errorData);
    }
}
