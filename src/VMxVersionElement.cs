/*
 * Data-contract types that describe a version entry: a name, a version and an internal version
 * string, plus a list of components with their own name and version. VMxVersionElement keeps its
 * components in a private Collection. Readers see it as an IEnumerable, while the serializer fills
 * it through a private setter that copies the incoming sequence. KnownType lets the serializer
 * handle the concrete component class behind the interface-typed element members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

using BTrace = Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    //Summary:
    //       Version
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxVersionComponent")]
    class VMxVersionComponent : IVMxVersionComponentV1
    {
        #region Constructor
        public VMxVersionComponent()
        {
        }

        #endregion Constructor

        #region Properties

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }

        #endregion Properties


        #region Public methods

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "VMxVersionComponent: Name: {0}, Version: {1}", Name, Version);
        }
        #endregion Public methods
    }

    /// <summary>
    /// The contract name is the interface name, so the serialized form refers to that name and not
    /// to the class name.
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxVersionElement")]
    [KnownType(typeof(VMxVersionComponent))]
    public class VMxVersionElement : IVMxVersionElementV1
    {

        #region Constructor

        public VMxVersionElement()
        {
            _components = new Collection<IVMxVersionComponentV1>();
        }

        #endregion Constructor

        #region Properties

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string InternalVersion { get; set; }


        /// <summary>
        /// The getter returns the live collection, so it always reflects AddComponent calls. The
        /// setter builds a fresh Collection from a copy of the given sequence; a null value throws
        /// in the List constructor.
        /// </summary>
        [DataMember]
        public IEnumerable<IVMxVersionComponentV1> Components
        {
            get
            {
                return _components;
            }
            private set
            {
                _components = new Collection<IVMxVersionComponentV1>(new List<IVMxVersionComponentV1>(value));
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Returns false only when the backing field is null. Duplicates and null components are
        /// appended without any check.
        /// </summary>
        public bool AddComponent(IVMxVersionComponentV1 component)
        {
            // The deserializer builds the object without the constructor and sets the field
            // through the private setter of Components.
            if (_components == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err, "Can't access components!");
                return false;
            }

            _components.Add(component);

            return true;
        }

        #endregion Public methods

        #region private members
        
        /// <summary>
        /// Set to an empty collection by the constructor and replaced by the setter, so in both
        /// cases this class alone owns the instance.
        /// </summary>
        private Collection<IVMxVersionComponentV1> _components;
        #endregion private members
    }
}
