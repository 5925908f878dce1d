using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Combines Component Type and a Pointer to the actual Component for VMXComponentConfigIterator
    /// </summary>
    internal class VMxComponentReference
    {

        #region Properties
        /// <summary>
        /// The VMx component Module type
        /// </summary>
        public VCModuleTypeEnum ComponentType { get; private set; }

        /// <summary>
        /// The VMx component object
        /// </summary>
        public IMWComponentAccess ComponentAccess { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxComponentReference" /> class.
        /// </summary>
        public VMxComponentReference()
        {
            // The parameterless form holds no component: type None and a null access.
            ComponentType = VCModuleTypeEnum.None;
            ComponentAccess = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxComponentReference" /> class.
        /// </summary>
        /// <param name="componentType">Type of the component.</param>
        /// <param name="componentAccess">VMxComponent.</param>
        public VMxComponentReference(VCModuleTypeEnum componentType, IMWComponentAccess componentAccess)
        {
            // Both values are fixed once built; the setters are private.
            ComponentType = componentType;
            ComponentAccess = componentAccess;
        }

        #endregion
    }
}
