namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// MEF contract of a managed simulation component: an assembly listed as a component exports
    /// one part of this type (VMxManagedComponentWrapper imports it through VCModuleHelper).
    /// </summary>
    public interface IMWManagedController : IMWComponentAccess
    {
    }
}
