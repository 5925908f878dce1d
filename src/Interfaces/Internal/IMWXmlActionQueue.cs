namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The actions of one XML procedure, in the order they run.
    /// </summary>
    public interface IMWXmlActionQueue : IMWQueue<IMWXmlAction>
    {
    }
}
