namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Marks a component that wraps a loaded simulation library (VMxComponent). No caller uses
    /// members through this interface.
    /// </summary>
    public interface IMWComponentLibrary
    {
    }
}
