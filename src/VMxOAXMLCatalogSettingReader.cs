using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Reads the data-dictionary catalogs that the components own from the backend's
    /// vmxbackend.xml:
    /// <code>
    /// &lt;siemens840evovc&gt; ... &lt;catalogs&gt;
    ///     &lt;catalog name="NCK_CATALOG" component="simNCK" /&gt;
    /// &lt;/catalogs&gt; &lt;/siemens840evovc&gt;
    /// </code>
    /// name is the name of the component's memory-mapped catalog, component the owning
    /// component. The catalogs element is optional; a component owns at most one catalog.
    /// </summary>
    public class VMxOAXMLCatalogSettingReader
    {
        private const string XPathCatalogs = @"/siemens840evovc/catalogs/catalog";

        /// <summary>
        /// Reads the catalog pairs: key is the owning component, value the catalog name (the pair
        /// VMxOADataDictionaryAccessService.CreateAndCacheDataDictionary takes).
        /// </summary>
        /// <param name="xmlFilePath">Path of vmxbackend.xml</param>
        public IVCResult<VCDictionary<string, string>> ReadDataDictionaryEntries(string xmlFilePath)
        {
            if (string.IsNullOrWhiteSpace(xmlFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "xml file path is null or empty!");
                return new VCResult<VCDictionary<string, string>>();
            }

            var domainSchemaHelper = new VMxDomainAssemblyTypeHelper();
            var xmlFileHelper = new VCSettingXmlFileHelper(xmlFilePath, domainSchemaHelper.GetType());
            if (!xmlFileHelper.IsValid())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "{0} is not valid!", xmlFilePath);
                return new VCResult<VCDictionary<string, string>>();
            }

            var catalogs = new VCDictionary<string, string>();
            var xmlReader = new VCSettingXmlReader();
            if (!xmlReader.ReadXPathItemsFromFile(filename: xmlFilePath, xPathToReadFrom: XPathCatalogs, domainAssemblyType: domainSchemaHelper.GetType(), searchForValidSchemaInNode: item =>
            {
                string catalogName = item.GetAttribute("name", string.Empty);
                string componentName = item.GetAttribute("component", string.Empty);
                if (string.IsNullOrWhiteSpace(catalogName) || string.IsNullOrWhiteSpace(componentName))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Catalog without name or component!");
                    return false;
                }
                if (catalogs.ContainsKey(componentName))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Component {0} owns more than one catalog!", componentName);
                    return false;
                }
                catalogs.Add(componentName, catalogName);
                return true;
            }))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read {0} from {1}!", XPathCatalogs, xmlFilePath);
                return new VCResult<VCDictionary<string, string>>();
            }

            return new VCResult<VCDictionary<string, string>>(catalogs, true);
        }
    }
}
