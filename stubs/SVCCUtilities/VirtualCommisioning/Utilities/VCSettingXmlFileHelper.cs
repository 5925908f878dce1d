// Stand-in for the utilities library's VCSettingXmlFileHelper: loads a settings XML file, validates
// it against the schema a domain assembly carries, and selects nodes by XPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// One settings XML file. The schema comes from the assembly of the domain type: every
    /// manifest resource of that assembly whose name ends with ".xsd". <see cref="IsValid"/>
    /// loads the file validated, <see cref="InitXPathNavigator"/> loads it as it is; either makes
    /// <see cref="Select"/> usable.
    /// </summary>
    public class VCSettingXmlFileHelper
    {
        private readonly string _fileName;
        private readonly Type _domainAssemblyType;
        private XPathNavigator _navigator;

        /// <summary>
        /// Names the file and the type whose assembly carries its schema.
        /// </summary>
        /// <param name="fileName">Path of the XML file.</param>
        /// <param name="domainAssemblyType">A type of the assembly that carries the schema.</param>
        public VCSettingXmlFileHelper(string fileName, Type domainAssemblyType)
        {
            _fileName = fileName;
            _domainAssemblyType = domainAssemblyType;
        }

        /// <summary>
        /// Loads the file and validates it against the schema. Any validation error or warning
        /// (e.g. an element the schema does not declare) makes it invalid.
        /// </summary>
        /// <returns>True when the file exists, is well formed and valid.</returns>
        public bool IsValid()
        {
            _navigator = null;
            if (!FileExists())
            {
                return false;
            }

            XmlSchemaSet schemas = LoadSchemas(_domainAssemblyType);
            if (schemas == null)
            {
                return false;
            }

            List<string> problems = new List<string>();
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                Schemas = schemas,
                DtdProcessing = DtdProcessing.Prohibit
            };
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += (sender, e) =>
                problems.Add(string.Format("{0} at {1}:{2}: {3}", e.Severity, e.Exception?.LineNumber, e.Exception?.LinePosition, e.Message));

            XPathDocument document = Load(settings);
            if (document == null)
            {
                return false;
            }

            if (problems.Count > 0)
            {
                foreach (string problem in problems)
                {
                    SLBTracer.Text(BTraceLevel.Err, "{0} is not valid: {1}", _fileName, problem);
                }
                return false;
            }

            _navigator = document.CreateNavigator();
            return true;
        }

        /// <summary>
        /// Loads the file without validating it.
        /// </summary>
        /// <returns>The navigator on the document; a failure when the file is missing or not
        /// well formed.</returns>
        public IVCResult<XPathNavigator> InitXPathNavigator()
        {
            _navigator = null;
            if (!FileExists())
            {
                return new VCResult<XPathNavigator>();
            }

            XPathDocument document = Load(new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            if (document == null)
            {
                return new VCResult<XPathNavigator>();
            }

            _navigator = document.CreateNavigator();
            return new VCResult<XPathNavigator>(_navigator, true);
        }

        /// <summary>
        /// Selects nodes of the loaded document.
        /// </summary>
        /// <param name="xPath">The XPath expression.</param>
        /// <returns>The selected nodes; a failure when nothing is loaded or the expression is
        /// wrong.</returns>
        public IVCResult<XPathNodeIterator> Select(string xPath)
        {
            if (_navigator == null)
            {
                SLBTracer.Text(BTraceLevel.Err, "{0} is not loaded!", _fileName);
                return new VCResult<XPathNodeIterator>();
            }

            try
            {
                return new VCResult<XPathNodeIterator>(_navigator.Select(xPath), true);
            }
            catch (Exception e) when (e is XPathException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "XPath \"{0}\" can't be used: {1}", xPath, e.Message);
                return new VCResult<XPathNodeIterator>();
            }
        }

        /// <summary>
        /// The schemas the assembly of the type carries (manifest resources ending in ".xsd").
        /// </summary>
        /// <returns>The compiled schema set, or null when there is none or it is broken.</returns>
        internal static XmlSchemaSet LoadSchemas(Type domainAssemblyType)
        {
            if (domainAssemblyType == null)
            {
                SLBTracer.Trace(BTraceLevel.Err, "No domain type to take the schema from!");
                return null;
            }

            Assembly assembly = domainAssemblyType.Assembly;
            XmlSchemaSet schemas = new XmlSchemaSet();
            try
            {
                foreach (string resourceName in assembly.GetManifestResourceNames())
                {
                    if (!resourceName.EndsWith(".xsd", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream == null)
                        {
                            continue;
                        }
                        schemas.Add(XmlSchema.Read(stream, null));
                    }
                }

                if (schemas.Count == 0)
                {
                    SLBTracer.Text(BTraceLevel.Err, "Assembly {0} carries no .xsd resource!", assembly.GetName().Name);
                    return null;
                }

                schemas.Compile();
                return schemas;
            }
            catch (Exception e) when (e is XmlSchemaException || e is XmlException || e is IOException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Schema of assembly {0} can't be read: {1}", assembly.GetName().Name, e.Message);
                return null;
            }
        }

        private bool FileExists()
        {
            if (string.IsNullOrWhiteSpace(_fileName) || !File.Exists(_fileName))
            {
                SLBTracer.Text(BTraceLevel.Err, "XML file \"{0}\" not found!", _fileName);
                return false;
            }
            return true;
        }

        private XPathDocument Load(XmlReaderSettings settings)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(_fileName, settings))
                {
                    return new XPathDocument(reader);
                }
            }
            catch (Exception e) when (e is XmlException || e is XmlSchemaException || e is IOException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "XML file \"{0}\" can't be read: {1}", _fileName, e.Message);
                return null;
            }
        }
    }
}
