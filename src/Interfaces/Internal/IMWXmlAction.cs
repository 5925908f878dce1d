namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One action of an XML procedure (a function call at a component). Callers read the action
    /// through VMxXmlAction; no member is used through this interface.
    /// </summary>
    public interface IMWXmlAction
    {
    }
}
