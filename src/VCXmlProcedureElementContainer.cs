/*
 * Names a dictionary of XML procedure elements keyed by string, adding no members.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using Siemens.VirtualCommisioning.Utilities;

    public class VCXmlProcedureElementContainer : VCDictionary<string, VMxXmlProcedureElement>
    {
    }
}
