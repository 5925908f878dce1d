/*
 * Loads a managed component module through MEF. It first checks that the module exports
 * IMWManagedController, then composes this object so the imported property receives the
 * controller.
 */
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.ComponentModel.Composition;

namespace Siemens.VirtualPlatform.Middleware
{
  /// <summary>
  /// Class loads components using MEF
  /// See http://www.codeproject.com/Articles/166661/Meet-MEF-The-Managed-Extensibility-Framework
  /// </summary>
  internal class VMxManagedComponentWrapper
  {
    public VMxManagedComponentWrapper()
    {
      
    }
    public VCResult<IMWManagedController> LoadManagedComponent(string strComponentPath)
    {
      if(!VCModuleHelper.CheckModuleExportsInterface(strComponentPath,typeof(IMWManagedController)))
      {
        VMxBTracer.Trace(SAF.Libraries.Infrastructure.BTrace.SLBTraceLevelProvider.Err(), "Component does not export the expected interface.");
        return new VCResult<IMWManagedController>();
      }
      bool bResult = VCModuleHelper.LoadModuleWithMEF(strComponentPath, this);
      // The controller is read even when the MEF load fails, so callers must check the result flag
      // before using the value.
      return new VCResult<IMWManagedController>(PlugInManagedComponent,bResult);
    }

    /// <summary>
    /// Passing this to LoadModuleWithMEF lets the composition fill this import.
    /// </summary>
    [Import(typeof(IMWManagedController))]
    private IMWManagedController PlugInManagedComponent { get; set; }

  }
}
