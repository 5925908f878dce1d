/*
 * A standard FIFO queue that also fulfils IMWQueue. Its ToString lists the items front to back,
 * each followed by one space.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System.Collections.Generic;
    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    public class VMxQueue<T> : Queue<T>, IMWQueue<T>
    {
        public override string ToString()
        {
            var result = new System.Text.StringBuilder();
            foreach (var item in this)
            {
                // Each item is followed by a space, so items 1 and 2 give "1 2 " with a trailing
                // space, and an empty queue gives an empty string.
                result.Append($"{item.ToString()} ");
            }

            return result.ToString();
        }
    }
}
