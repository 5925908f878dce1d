using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Facts about the data-dictionary catalogs.
    /// </summary>
    public interface IMWOACatalogInfoService
    {
        /// <summary>
        /// The name of the component that owns the catalog.
        /// </summary>
        /// <param name="catalogName">Name of the catalog.</param>
        IVCResult<string> GetComponentName(string catalogName);
    }
}
