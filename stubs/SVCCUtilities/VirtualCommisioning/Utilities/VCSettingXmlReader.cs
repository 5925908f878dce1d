// Stand-in for the utilities library's VCSettingXmlReader: hands the nodes an XPath selects, one
// by one, to a callback.
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Reads the nodes an XPath selects from a settings file or from an XML text, handing each to
    /// a callback. The read stops at the first node the callback refuses; no selected node at
    /// all is a successful read.
    /// </summary>
    public class VCSettingXmlReader
    {
        /// <summary>
        /// Validates the file against the schema the domain assembly carries (see
        /// <see cref="VCSettingXmlFileHelper"/>), then hands each selected node to the callback.
        /// </summary>
        /// <param name="filename">Path of the XML file.</param>
        /// <param name="xPathToReadFrom">The XPath that selects the nodes.</param>
        /// <param name="domainAssemblyType">A type of the assembly that carries the schema.</param>
        /// <param name="searchForValidSchemaInNode">Called per node; false stops the read as failed.</param>
        /// <returns>True when the file is valid and the callback took every node.</returns>
        public bool ReadXPathItemsFromFile(string filename, string xPathToReadFrom, Type domainAssemblyType, Func<XPathNavigator, bool> searchForValidSchemaInNode)
        {
            VCSettingXmlFileHelper fileHelper = new VCSettingXmlFileHelper(filename, domainAssemblyType);
            if (!fileHelper.IsValid())
            {
                return false;
            }

            IVCResult<XPathNodeIterator> nodes = fileHelper.Select(xPathToReadFrom);
            if (!nodes.Succeeded)
            {
                return false;
            }

            return HandNodesOn(nodes.Value, searchForValidSchemaInNode);
        }

        /// <summary>
        /// Hands each node the XPath selects in the XML text to the callback. The text may be a
        /// fragment (several top-level elements, e.g. the inner XML of a node).
        /// </summary>
        /// <param name="xmlString">The XML text.</param>
        /// <param name="xPathToReadFrom">The XPath that selects the nodes.</param>
        /// <param name="searchForValidSchemaInNode">Called per node; false stops the read as failed.</param>
        /// <returns>True when the text is well formed and the callback took every node.</returns>
        public bool ReadXPathItemsFromXmlString(string xmlString, string xPathToReadFrom, Func<XPathNavigator, bool> searchForValidSchemaInNode)
        {
            if (xmlString == null)
            {
                SLBTracer.Trace(BTraceLevel.Err, "No XML text to read!");
                return false;
            }

            XmlReaderSettings settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                DtdProcessing = DtdProcessing.Prohibit
            };

            XPathNodeIterator nodes;
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xmlString), settings))
                {
                    nodes = new XPathDocument(reader).CreateNavigator().Select(xPathToReadFrom);
                }
            }
            catch (Exception e) when (e is XmlException || e is XPathException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "XML text can't be read with \"{0}\": {1}", xPathToReadFrom, e.Message);
                return false;
            }

            return HandNodesOn(nodes, searchForValidSchemaInNode);
        }

        private static bool HandNodesOn(XPathNodeIterator nodes, Func<XPathNavigator, bool> searchForValidSchemaInNode)
        {
            if (searchForValidSchemaInNode == null)
            {
                SLBTracer.Trace(BTraceLevel.Err, "No callback for the XML nodes!");
                return false;
            }

            while (nodes.MoveNext())
            {
                if (!searchForValidSchemaInNode(nodes.Current.Clone()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
