using System;
using System.Globalization;
using System.Linq;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Reads the scheduling part of vmxbackend.xml:
    /// <code>
    /// &lt;scheduling strategy="serial"&gt;
    ///   &lt;module name="nck" priority="1" period="1"/&gt;
    ///   &lt;module name="plc" priority="2" period="2"/&gt;
    /// &lt;/scheduling&gt;
    /// </code>
    /// The file must validate against the backend schema, the strategy must be a supported one,
    /// each module may be named once and every period must be at least 1. A module that the
    /// component container does not hold (e.g. one with load order 0) is only traced: the
    /// consumers skip such entries.
    /// </summary>
    public class VMxXmlSchedulerSettingReader
    {
        private const string XPathScheduling = "/siemens840evovc/scheduling";
        private const string XPathSchedulingModules = "/siemens840evovc/scheduling/module";

        private readonly IMWComponentContainer _componentContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxXmlSchedulerSettingReader"/> class.
        /// </summary>
        /// <param name="componentContainer">The components the module names are checked against</param>
        public VMxXmlSchedulerSettingReader(IMWComponentContainer componentContainer)
        {
            _componentContainer = componentContainer;
        }

        /// <summary>
        /// Validates the file against the backend schema, reads strategy and module entries and
        /// checks them. Any failure gives a result with Succeeded false.
        /// </summary>
        /// <param name="xmlFilePath">Path of vmxbackend.xml</param>
        /// <returns>The scheduling settings</returns>
        public VMxXmlSchedulerSettingReaderResult ReadAndValidateSchedulingSettings(string xmlFilePath)
        {
            if (string.IsNullOrWhiteSpace(xmlFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "xml file path is null or empty!");
                return new VMxXmlSchedulerSettingReaderResult();
            }

            if (_componentContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
                return new VMxXmlSchedulerSettingReaderResult();
            }

            Type domainAssemblyType = typeof(VMxDomainAssemblyTypeHelper);
            VCSettingXmlFileHelper xmlFileHelper = new VCSettingXmlFileHelper(xmlFilePath, domainAssemblyType);
            if (!xmlFileHelper.IsValid())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "{0} is not valid!", xmlFilePath);
                return new VMxXmlSchedulerSettingReaderResult();
            }

            VCSettingXmlReader xmlReader = new VCSettingXmlReader();

            // The schema allows exactly one scheduling element.
            MWSchedulerStrategyEnum strategy = MWSchedulerStrategyEnum.None;
            if (!xmlReader.ReadXPathItemsFromFile(filename: xmlFilePath, xPathToReadFrom: XPathScheduling, domainAssemblyType: domainAssemblyType, searchForValidSchemaInNode: item =>
            {
                strategy = VMxSchedulerStrategyConverter.FromString(item.GetAttribute("strategy", string.Empty));
                return true;
            }))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read {0} from {1}!", XPathScheduling, xmlFilePath);
                return new VMxXmlSchedulerSettingReaderResult();
            }

            if (strategy == MWSchedulerStrategyEnum.None)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No supported scheduling strategy in {0}!", xmlFilePath);
                return new VMxXmlSchedulerSettingReaderResult();
            }

            VMxXmlSchedulingElementContainer elements = new VMxXmlSchedulingElementContainer();
            if (!xmlReader.ReadXPathItemsFromFile(filename: xmlFilePath, xPathToReadFrom: XPathSchedulingModules, domainAssemblyType: domainAssemblyType, searchForValidSchemaInNode: item =>
            {
                string name = item.GetAttribute("name", string.Empty);
                string priorityText = item.GetAttribute("priority", string.Empty);
                string periodText = item.GetAttribute("period", string.Empty);

                ushort priority;
                if (!ushort.TryParse(priorityText, NumberStyles.None, CultureInfo.InvariantCulture, out priority))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid priority \"{0}\" for module {1}!", priorityText, name);
                    return false;
                }

                uint period;
                if (!uint.TryParse(periodText, NumberStyles.None, CultureInfo.InvariantCulture, out period) || period == 0)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid period \"{0}\" for module {1}!", periodText, name);
                    return false;
                }

                elements.Add(new VMxXmlSchedulingElement { ModuleName = name, Priority = priority, Period = period });
                return true;
            }))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read {0} from {1}!", XPathSchedulingModules, xmlFilePath);
                return new VMxXmlSchedulerSettingReaderResult();
            }

            if (!ValidateSchedulingElements(elements))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Scheduling settings in {0} are not valid!", xmlFilePath);
                return new VMxXmlSchedulerSettingReaderResult();
            }

            return new VMxXmlSchedulerSettingReaderResult(true, strategy, elements);
        }

        /// <summary>
        /// Each module may be scheduled once. Modules the container does not hold are traced as
        /// warnings only.
        /// </summary>
        private bool ValidateSchedulingElements(VMxXmlSchedulingElementContainer elements)
        {
            foreach (VMxXmlSchedulingElement element in elements)
            {
                if (string.IsNullOrWhiteSpace(element.ModuleName))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Scheduling entry without module name: {0}", element.ToString());
                    return false;
                }

                if (elements.Count(e => e.ModuleName == element.ModuleName) > 1)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Module {0} is scheduled more than once!", element.ModuleName);
                    return false;
                }

                if (!_componentContainer.IsKnownComponent(element.ModuleName))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Wrn(), "Scheduled module {0} is no loaded component!", element.ModuleName);
                }
            }

            return true;
        }
    }
}
