/*
 * Loads the event-to-procedure mapping from a settings XML file and checks it before handing it
 * out. ReadAndValidateEventProcedureMapping first has the file checked by VCSettingXmlFileHelper,
 * then walks every /siemens840evovc/events/event node, turning each into a
 * VCXmlEventProcedureElement keyed by the event type its name converts to. Only after the whole
 * file is read does ValidateEventProcedureMapping ask the injected procedure provider whether
 * every referenced procedure exists, so a mapping is returned only if both steps pass.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Domain;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.Tools;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VCXmlEventProcedureReader
    {
        /// <summary>
        /// May be null, since the constructor stores whatever it gets; validation then fails
        /// instead of throwing.
        /// </summary>
        private readonly IMWProcedureProvider _vcProcedureProvider = null;
        public VCXmlEventProcedureReader(IMWProcedureProvider procedureProvider)
        {
            _vcProcedureProvider = procedureProvider;
        }
        public VCResult<VCXmlEventProcedureContainer> ReadAndValidateEventProcedureMapping(string xmlFilePath)
        {
            // The helper's runtime type is what both the file check and the reader receive as
            // domainAssemblyType.
            var domainSchemaHelper = new VMxDomainAssemblyTypeHelper();
            var xmlFileHelper = new VCSettingXmlFileHelper(fileName: xmlFilePath, domainAssemblyType: domainSchemaHelper.GetType());
            if (!xmlFileHelper.IsValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "IsValid failed!");
                return new VCResult<VCXmlEventProcedureContainer>();
            }
            var vcEventProcedureDictionary = new VCXmlEventProcedureContainer();
            var xmlReader = new VCSettingXmlReader();
            // The callback runs once per event node; its false return on a duplicate is reported
            // to the reader, and only the reader's overall bool is checked here.
            if (!xmlReader.ReadXPathItemsFromFile(filename: xmlFilePath, xPathToReadFrom: @"/siemens840evovc/events/event", domainAssemblyType: domainSchemaHelper.GetType(), searchForValidSchemaInNode: item =>
            {
                var eventProcedure = new VCXmlEventProcedureElement();
                eventProcedure.EventName = item.GetAttribute("name", string.Empty);
                eventProcedure.Procedure = item.GetAttribute("procedure", string.Empty);
                VMxEventTypeEnum eventId = VMxEventTypeConverter.GetEventEnumByName(eventProcedure.EventName);
                // Duplicates are detected by converted event type, not by raw name, so two names
                // that convert to the same VMxEventTypeEnum value count as the same event.
                if (vcEventProcedureDictionary.ContainsKey(eventId))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Procedure {0} has been already defined! Only one definition is allowed!", item.Name);
                    return false;
                }
                vcEventProcedureDictionary.Add(eventId, eventProcedure);
                return true;
            }))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ReadXPathItemsFromFile failed for file {0}!", xmlFilePath);
                return new VCResult<VCXmlEventProcedureContainer>();
            }
            if (!ValidateEventProcedureMapping(eventProcedureContainer: vcEventProcedureDictionary))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ValidateEventProcedureMapping failed!");
                return new VCResult<VCXmlEventProcedureContainer>();
            }
            return new VCResult<VCXmlEventProcedureContainer>(value: vcEventProcedureDictionary, succeeded: true);
        }
        private bool ValidateEventProcedureMapping(VCXmlEventProcedureContainer eventProcedureContainer)
        {
            if (_vcProcedureProvider == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access procedure provider!");
                return false;
            }
            // Stops at the first unknown procedure; an empty container passes.
            foreach (VCXmlEventProcedureElement item in eventProcedureContainer.Values)
            {
                if (!_vcProcedureProvider.IsKnownProcedure(item.Procedure))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Procedure {0} is not known!", item.Procedure);
                    return false;
                }
            }
            return true;
        }
    }
}
