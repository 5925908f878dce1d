/*
 * Names the queue of XML actions for the IMWXmlActionQueue interface.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    public class VMxXmlActionQueue : VMxQueue<IMWXmlAction>, IMWXmlActionQueue
    {
    }
}
