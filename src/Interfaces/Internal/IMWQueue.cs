using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// A first-in, first-out queue (VMxQueue, a Queue&lt;T&gt;); callers walk it with foreach.
    /// </summary>
    /// <typeparam name="T">Type of the queued items.</typeparam>
    public interface IMWQueue<T> : IEnumerable<T>
    {
    }
}
