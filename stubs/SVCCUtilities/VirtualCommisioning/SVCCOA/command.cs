// Stand-in for the outside OA wire library: the XML command exchanged over the OA pipe.
using System.Xml.Serialization;

namespace Siemens.VirtualCommisioning.SVCCOA
{
    /// <summary>
    /// One OA command or its reply, for XmlSerializer:
    /// <c>&lt;command name="VC_OA_STARTSESSION"&gt;&lt;parameter name="..." type="string"&gt;value&lt;/parameter&gt;...&lt;/command&gt;</c>.
    /// A reply carries the command's name and VC_CMD_PARAM_RETURN_RESULT as its first parameter.
    /// </summary>
    [XmlRoot("command", Namespace = "", IsNullable = false)]
    public class command
    {
        /// <summary>The parameters, one <c>parameter</c> element each, in order.</summary>
        [XmlElement("parameter")]
        public parameter[] parameter { get; set; }

        /// <summary>The command name, e.g. VC_OA_OPENPROJECT.</summary>
        [XmlAttribute("name")]
        public string name { get; set; }
    }
}
