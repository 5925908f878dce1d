using System;
using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Unique identifier of a backend installation
    /// Restrictions: family and version form an unique pair
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxBackendIdentity")]
    [KnownType(typeof(VMxVersion))]
    public class VMxBackendIdentity: IVMxBackendIdentityV1
    {
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="family"></param>
        /// <param name="version"></param>
        public VMxBackendIdentity(string family, IVMxVersionV1 version)
        {
            // Neither argument is checked here, so an identity may carry a null family or version.
            Family = family;
            Version = version;
        }

        /// <summary>
        /// Gets the family name of an installed backend
        /// </summary>
        [DataMember]
        public string Family { get; private set; }

        /// <summary>
        /// Gets the version of an installed backend
        /// </summary>
        [DataMember]
        public IVMxVersionV1 Version { get; private set; }

        
    }
}
