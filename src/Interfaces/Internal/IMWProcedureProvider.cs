using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The procedures read from the backend configuration, by name.
    /// </summary>
    public interface IMWProcedureProvider
    {
        /// <summary>
        /// Procedure of the given name.
        /// </summary>
        IVCResult<IMWXmlProcedureElement> GetProcedure(string procedureName);

        /// <summary>
        /// True if a procedure of the given name is known.
        /// </summary>
        bool IsKnownProcedure(string procedureName);
    }
}
