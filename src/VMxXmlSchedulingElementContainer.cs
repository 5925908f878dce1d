using System.Collections.ObjectModel;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The module entries of the scheduling part of vmxbackend.xml, in file order.
    /// </summary>
    public class VMxXmlSchedulingElementContainer : Collection<VMxXmlSchedulingElement>
    {
    }
}
