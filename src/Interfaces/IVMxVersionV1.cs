using System;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// A five-part version (Major, Minor, ServicePack, Hotfix, Build). On the wire it is a
    /// VMxVersion (data contract "IVMxVersion").
    /// </summary>
    public interface IVMxVersionV1
    {
        /// <summary>
        /// Major part.
        /// </summary>
        UInt16 Major { get; }

        /// <summary>
        /// Minor part.
        /// </summary>
        UInt16 Minor { get; }

        /// <summary>
        /// Service pack.
        /// </summary>
        UInt16 ServicePack { get; }

        /// <summary>
        /// Hotfix.
        /// </summary>
        UInt16 Hotfix { get; }

        /// <summary>
        /// Build number.
        /// </summary>
        UInt16 Build { get; }

        /// <summary>
        /// The version as text: short form ("4.7 SP2") when Build is 0, otherwise the long form
        /// ("04.07.02.01.005"); empty for 0.0.0.0.0.
        /// </summary>
        string ToVersionString { get; }
    }
}
