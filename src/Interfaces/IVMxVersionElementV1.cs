using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Content of a version file (root element Info). On the wire it is a VMxVersionElement
    /// (data contract "IVMxVersionElement").
    /// </summary>
    public interface IVMxVersionElementV1
    {
        /// <summary>
        /// Product name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Version text.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Internal version text.
        /// </summary>
        string InternalVersion { get; }

        /// <summary>
        /// Components listed in the file, in file order.
        /// </summary>
        IEnumerable<IVMxVersionComponentV1> Components { get; }
    }
}
