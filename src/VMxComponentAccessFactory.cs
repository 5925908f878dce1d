/*
 * Decides how to load a component module from the type reported for its path: native modules are
 * wrapped in NativeDllWrapper, and managed ones are loaded through VMxManagedComponentWrapper,
 * whose controller then serves as the access object. Results are wrapped in VCResult, whose
 * Succeeded flag tells VMxComponent whether a reference exists. When the type cannot be determined
 * or is unknown, the initial default result is returned unchanged. Success or failure is traced
 * once at the end for every path that reaches the switch.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    internal static class VMxComponentAccessFactory
    {
        #region Public Methods

        public static VCResult<VMxComponentReference> LoadComponent(string strComponentPath)
        {
            // This default result is what the early return and the unknown-type cases hand back.
            VCResult<VMxComponentReference> pComponentReference = new VCResult<VMxComponentReference>();

            VCResult<VCModuleTypeEnum> _eComponentType = VCModuleHelper.GetModuleType(strComponentPath);

            if (!_eComponentType.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Can't determine component type for {0}", strComponentPath);
                return pComponentReference;
            }

            switch (_eComponentType.Value)
            {
                case VCModuleTypeEnum.Native:
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Inf, "Component {0} is native, try to load", strComponentPath);
                        pComponentReference = LoadNativeComponent(strComponentPath);
                        break;
                    }
                case VCModuleTypeEnum.Managed:
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Inf, "Component {0} is managed, try to load", strComponentPath);
                        pComponentReference = LoadManagedComponent(strComponentPath);
                        break;
                    }
                // Unknown and any unlisted enum value are handled identically: nothing is loaded.
                case VCModuleTypeEnum.Unknown:
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err, "Component {0} has unknown type, don't load", strComponentPath);
                        break;
                    }
                default:
                    VMxBTracer.Text(SLBTraceLevelProvider.Err, "Component {0} has unknown type, don't load", strComponentPath);
                    break;
            }

            if (pComponentReference.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf, "Component was loaded successfully");
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Component was not loaded");
            }

            return pComponentReference;
        }

        #endregion

        #region Non-Public Methods

        private static VCResult<VMxComponentReference> LoadNativeComponent(string strComponentPath)
        {
            // Once the wrapper is constructed, the native path reports success without any further
            // check.
            IMWComponentAccess pComponentAccess = new NativeDllWrapper(strComponentPath);
            return new VCResult<VMxComponentReference>(new VMxComponentReference(VCModuleTypeEnum.Native, pComponentAccess), true);
        }

        private static VCResult<VMxComponentReference> LoadManagedComponent(string strComponentPath)
        {
            VMxManagedComponentWrapper managedWrapper = new VMxManagedComponentWrapper();
            VCResult<IMWManagedController> managedController = managedWrapper.LoadManagedComponent(strComponentPath);
            // A failed managed load yields a fresh default result, so the caller sees it as not
            // loaded.
            if (!managedController.Succeeded)
            {
                return new VCResult<VMxComponentReference>();
            }
            return new VCResult<VMxComponentReference>(new VMxComponentReference(VCModuleTypeEnum.Managed, managedController.Value), true);
        }

        #endregion
    }
}
