/*
 * Reads procedure definitions from a settings XML file and checks them against the known
 * components. ReadAndValidateProcedures runs the file-level check, then ReadProceduresFromFile
 * builds one VMxXmlProcedureElement per /siemens840evovc/procedures/procedure node, parsing each
 * node's inner XML into an action queue through ReadActionListFromXmlString. ValidateProcedures
 * then requires every action's module name to be a known component. ReadPerformaCommandFromString
 * is a separate public entry that turns a commands XML string into a MWXmlPerformCommandBuilder;
 * nothing else in the class calls it.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Domain;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VCXmlProcedureReader
    {
        /// <summary>
        /// Stored as given and may be null, in which case ValidateProcedures fails every call.
        /// </summary>
        private IMWComponentContainer _vcComponentContainer;
        public VCXmlProcedureReader(IMWComponentContainer componentContainer)
        {
            _vcComponentContainer = componentContainer;
        }
        public VCResult<VCXmlProcedureElementContainer> ReadAndValidateProcedures(string xmlFilePath)
        {
            var domainSchemaHelper = new VMxDomainAssemblyTypeHelper();
            var xmlFileHelper = new VCSettingXmlFileHelper(fileName: xmlFilePath, domainAssemblyType: domainSchemaHelper.GetType());
            if (!xmlFileHelper.IsValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "IsValid failed!");
                return new VCResult<VCXmlProcedureElementContainer>();
            }
            // Procedures are read in full before any component check, so a component error is only
            // seen once the whole file parses.
            var readResult = ReadProceduresFromFile(xmlFilePath);
            if (!readResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ReadProceduresFromFile failed for file {0}!", xmlFilePath);
                return new VCResult<VCXmlProcedureElementContainer>();
            }
            if (!ValidateProcedures(procedureElements: readResult.Value))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ValidateSchedulerSettings failed!");
                return new VCResult<VCXmlProcedureElementContainer>();
            }
            // On success the result from ReadProceduresFromFile is passed through unchanged.
            return readResult;
        }
        private VCResult<VCXmlProcedureElementContainer> ReadProceduresFromFile(string xmlFilePath)
        {
            var vcProcedures = new VCXmlProcedureElementContainer();
            var xmlReader = new VCSettingXmlReader();
            var domainSchemaHelper = new VMxDomainAssemblyTypeHelper();
            // One callback per procedure node; it returns false only on a duplicate name, and the
            // reader's combined bool becomes the result's Succeeded flag.
            var itemsRead = xmlReader.ReadXPathItemsFromFile(filename: xmlFilePath, xPathToReadFrom: @"/siemens840evovc/procedures/procedure", domainAssemblyType: domainSchemaHelper.GetType(), searchForValidSchemaInNode: item =>
            {
                VMxProgressTextEnum progressText;
                var progressTextResource = item.GetAttribute("progressTextResource", string.Empty);
                // Enum.TryParse here is case-sensitive and also accepts numeric strings; an
                // unparsable or missing key is logged but does not reject the procedure, which
                // falls back to VMxProgressTextEnum.None.
                if (!Enum.TryParse(progressTextResource, out progressText))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get valid progressText, could not parse key '{0}'", progressTextResource);
                    progressText = VMxProgressTextEnum.None;
                }
                var procedure = new VMxXmlProcedureElement();
                procedure.Name = item.GetAttribute("name", string.Empty);
                procedure.SuspendScheduling = VCTypeStringConverter.ToBool(item.GetAttribute("suspendScheduling", string.Empty));
                procedure.EnableProgress = VCTypeStringConverter.ToBool(item.GetAttribute("enableProgress", string.Empty));
                procedure.ProgressText = progressText;
                // The queue is taken from the action result's Value; actions are parsed before the
                // duplicate-name check below.
                procedure.Actions = ReadActionListFromXmlString(item.InnerXml).Value;
                if (vcProcedures.ContainsKey(procedure.Name))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Procedure {0} has been already defined! Only one definition is allowed!", procedure.Name);
                    return false;
                }
                vcProcedures.Add(procedure.Name, procedure);
                return true;
            });
            // The container is returned even when reading failed, holding whatever procedures were
            // added before; the caller discards it in that case.
            return new VCResult<VCXmlProcedureElementContainer>(value: vcProcedures, succeeded: itemsRead);
        }
        /// <summary>
        /// Checks actions across all procedures and fails on the first module name the component
        /// container does not know; procedures without actions pass.
        /// </summary>
        private bool ValidateProcedures(VCXmlProcedureElementContainer procedureElements)
        {
            if (_vcComponentContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
                return false;
            }
            foreach (VMxXmlProcedureElement item in procedureElements.Values)
            {
                foreach (VMxXmlAction action in item.Actions)
                {
                    if (!_vcComponentContainer.IsKnownComponent(action.ModuleName))
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid component name {0} specified at procedure {1}", action.ModuleName, item.ToString());
                        return false;
                    }
                }
            }
            return true;
        }
        //Deserialize the list of actions
        private VCResult<VMxXmlActionQueue> ReadActionListFromXmlString(string xmlContent)
        {
            // The relative path actions/action is applied to the given XML string, which here is a
            // procedure node's inner XML.
            var xmlProcedureActionQueue = new VMxXmlActionQueue();
            var xmlReader = new VCSettingXmlReader();
            var itemsRead = xmlReader.ReadXPathItemsFromXmlString(xmlString: xmlContent, xPathToReadFrom: @"actions/action", searchForValidSchemaInNode: item =>
            {
                var xmlProcedureAction = new VMxXmlAction();
                xmlProcedureAction.ModuleName = item.GetAttribute("modulename", string.Empty);
                xmlProcedureAction.Function = item.GetAttribute("function", string.Empty);
                // The action's inner XML is kept as a raw string, so parameters are not parsed or
                // validated at this stage.
                xmlProcedureAction.FunctionParameter = item.InnerXml;
                // Actions are queued in the order the reader supplies them, which is the order
                // they will be dequeued.
                xmlProcedureActionQueue.Enqueue(xmlProcedureAction);
                return true;
            });
            return new VCResult<VMxXmlActionQueue>(value: xmlProcedureActionQueue, succeeded: itemsRead);
        }
        //Deserialize the command list
        public VCResult<MWXmlPerformCommandBuilder> ReadPerformaCommandFromString(string xmlContent)
        {
            var xmlPerformCommandBuilder = new MWXmlPerformCommandBuilder();
            var xmlReader = new VCSettingXmlReader();
            var itemsRead = xmlReader.ReadXPathItemsFromXmlString(xmlString: xmlContent, xPathToReadFrom: @"commands/command", searchForValidSchemaInNode: item =>
            {
                var xmlPerformCommand = new MWXmlPerformCommand();
                xmlPerformCommand.Command = item.GetAttribute("name", string.Empty);
                // All three parameter attributes are read regardless of parameterCount; the count
                // itself is only converted, not compared with them.
                xmlPerformCommand.ParameterCount = VCTypeStringConverter.ToInt32(item.GetAttribute("parameterCount", string.Empty));
                xmlPerformCommand.Parameter1 = item.GetAttribute("parameter1", string.Empty);
                xmlPerformCommand.Parameter2 = item.GetAttribute("parameter2", string.Empty);
                xmlPerformCommand.Parameter3 = item.GetAttribute("parameter3", string.Empty);
                xmlPerformCommandBuilder.AddPerformCommand(xmlPerformCommand);
                return true;
            });
            return new VCResult<MWXmlPerformCommandBuilder>(value: xmlPerformCommandBuilder, succeeded: itemsRead);
        }
    }
}
