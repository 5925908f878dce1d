using System.Collections.ObjectModel;
using System.Linq;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The scheduling elements a strategy cycles through, in the order of the configuration; the
    /// strategy sorts them by priority itself.
    /// </summary>
    public class MWSchedulingElementContainer : Collection<IMWSchedulingElement>
    {
        /// <summary>
        /// All elements for the trace, e.g. "[Name=nck Period=1 Priority=1; Name=plc Period=2 Priority=2]".
        /// </summary>
        public override string ToString()
        {
            return "[" + string.Join("; ", this.Select(element => null != element ? element.ToString() : "Null")) + "]";
        }
    }
}
