using System.Globalization;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// One module entry of the scheduling part of vmxbackend.xml:
    /// &lt;module name="..." priority="..." period="..."/&gt;.
    /// </summary>
    public class VMxXmlSchedulingElement
    {
        /// <summary>
        /// Name of the scheduled module, as in /siemens840evovc/modules/module/@name.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Position in the cycle; lower values run first.
        /// </summary>
        public ushort Priority { get; set; }

        /// <summary>
        /// The module runs on every period-th cycle; at least 1.
        /// </summary>
        public uint Period { get; set; }

        /// <summary>
        /// Invariant culture keeps the trace text independent of the machine's locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "VMxXmlSchedulingElement: ModuleName={0}, Priority={1}, Period={2}", ModuleName, Priority, Period);
        }
    }
}
