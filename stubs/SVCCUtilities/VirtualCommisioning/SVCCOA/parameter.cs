// Stand-in for the outside OA wire library: one parameter of an OA command.
using System.Xml.Serialization;

namespace Siemens.VirtualCommisioning.SVCCOA
{
    /// <summary>
    /// One parameter of a <see cref="command"/>: <c>&lt;parameter name="VC_CMD_PARAM_..." type="string"&gt;value&lt;/parameter&gt;</c>.
    /// </summary>
    public class parameter
    {
        /// <summary>The parameter name, e.g. VC_CMD_PARAM_RETURN_RESULT.</summary>
        [XmlAttribute("name")]
        public string name { get; set; }

        /// <summary>The value's type as text, e.g. string or uint32.</summary>
        [XmlAttribute("type")]
        public string type { get; set; }

        /// <summary>The value as text.</summary>
        [XmlText]
        public string Value { get; set; }
    }
}
