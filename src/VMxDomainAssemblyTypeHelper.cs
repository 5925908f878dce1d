namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Marker type: its assembly carries the schema of the backend's vmxbackend.xml
    /// (vmxbackend.xsd, an embedded resource). The readers hand this type to
    /// VCSettingXmlFileHelper / VCSettingXmlReader, which validate the file against that schema.
    /// </summary>
    public class VMxDomainAssemblyTypeHelper
    {
    }
}
