/*
 * Holds the procedures read once from the backend's current config file and serves them by name.
 * The constructor reads them and validates them against the component list. If a service is
 * missing or reading fails, the container stays null, and every lookup then fails.
 */
using System.Collections.Generic;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;


namespace Siemens.VirtualPlatform.Middleware
{
    public class VCProcedureProvider : IMWProcedureProvider
    {
        /// <summary>
        /// Null until a successful read; HasProcedures treats an empty container the same as a
        /// missing one.
        /// </summary>
        VCXmlProcedureElementContainer _vcProcedures;

        public VCProcedureProvider(IMWComponentService componentService, IMWBackendService backendService)
        {
            ReadVCProcedures(componentService, backendService);
        }

        /// <summary>
        /// Returns a failed result when no procedures are loaded, when the indexer throws
        /// KeyNotFoundException for the name, or when the stored entry is null; a missing name is
        /// traced with the full exception text.
        /// </summary>
        public IVCResult<IMWXmlProcedureElement> GetProcedure(string procedureName)
        {
            if (!HasProcedures())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No procedures available!");
                return new VCResult<IMWXmlProcedureElement>();
            }
            VMxXmlProcedureElement procedure = null;
            try
            {
                procedure = _vcProcedures[procedureName];
                return new VCResult<IMWXmlProcedureElement>(procedure, procedure != null); 
            }
            catch (KeyNotFoundException e)
            {
               VMxBTracer.Text(SLBTraceLevelProvider.Err(), e.ToString());
               return new VCResult<IMWXmlProcedureElement>();
            }         
        }

        /// <summary>
        /// Builds a full lookup result just to read its success flag, so an unknown name also
        /// writes the error traces of GetProcedure.
        /// </summary>
        public bool IsKnownProcedure(string procedureName)
        {
            return this.GetProcedure(procedureName).Succeeded;
        }


        void ReadVCProcedures(IMWComponentService componentService, IMWBackendService backendService)
        {
            if (null == componentService || null == backendService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return;
            }
            var backendConfigResult = backendService.GetCurrentBackendConfigFile();
            if (backendConfigResult.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get config file of backend!");
                return;
            }
            var backendConfigFile = backendConfigResult.Value;

            var procedureReader = new VCXmlProcedureReader(componentService.GetComponentList());
            var readResult = procedureReader.ReadAndValidateProcedures(backendConfigFile);
            if (false == readResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ReadAndValidateProcedures failed!");
                return;
            }
            _vcProcedures = readResult.Value;
        }

        bool HasProcedures()
        {
            return _vcProcedures != null && _vcProcedures.Count > 0; 
        }
    }
}
