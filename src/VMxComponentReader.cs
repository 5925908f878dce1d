/*
 * Builds a component container from the current backend's XML config file. The backend service
 * supplies both the config file path and the backend directory; each module node in the file
 * becomes a component whose library path is the backend directory combined with the node's path
 * attribute. Components named in the scheduling settings of the same file are then flagged as
 * scheduled, and the load orders are checked for strict increase. Any failed step traces an error
 * and ends reading, and only full success returns a result carrying the container.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Siemens.SAF.Utilities;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.Domain;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Reader fpr VMx Config files
    /// </summary>
    public class VMxComponentReader
    {
        #region private properties

        /// <summary>
        /// Reference to general event manager
        /// </summary>
        private readonly IMWEventService _eventService;

        /// <summary>
        /// Reference to component backend service
        /// </summary>
        private readonly IMWBackendService _backendService;

        /// <summary>
        /// Reference to provider for VMx variables
        /// </summary>
        private readonly IMWSampleDataChanged _sampleDataChangeHandler;
        #endregion

        #region public functions

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxComponentReader" /> class.
        /// </summary>
        /// <param name="eventService">The event service.</param>
        /// <param name="backendService">The backend service.</param>
        /// <param name="sampleDataChangeHandler">The sample data change handler.</param>
        public VMxComponentReader(IMWEventService eventService, IMWBackendService backendService, IMWSampleDataChanged sampleDataChangeHandler)
        {
            // None of these references is checked here: the backend service and the sample data
            // handler are tested for null where they are used, and the event service is passed on
            // to each component unchecked.
            _eventService = eventService;
            _backendService = backendService;
            _sampleDataChangeHandler = sampleDataChangeHandler;
        }

        /// <summary>
        /// Reads the and validate component list.
        /// </summary>
        /// <returns></returns>
        public IVCResult<IMWComponentContainer> ReadAndValidateComponentList()
        {
            // Checked before any call, because every later step needs the backend to find the
            // config file and the backend directory.
            if (_backendService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<IMWComponentContainer>();
            }

            // One file serves as the source of the module list, the scheduling settings and the
            // validation step.
            IVCResult<string> backendConfigFileRes = _backendService.GetCurrentBackendConfigFile();
            if (!backendConfigFileRes.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get config file of backend!");
                return new VCResult<IMWComponentContainer>();
            }

            string compoundXmlFile = backendConfigFileRes.Value;

            // A new container is filled on each call. readResult, built with the parameterless
            // constructor, is what all three failure paths below return.
            VMxComponentContainer vmxComponentContainer = new VMxComponentContainer();
            IVCResult<IMWComponentContainer> readResult = new VCResult<IMWComponentContainer>();

            // The order matters: the scheduling reader is given this container and flags
            // components by name, so the components must already be in it.
            if (!ReadComponentListFromFile(ref vmxComponentContainer, compoundXmlFile))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read  component list from {0}", compoundXmlFile);
                return readResult;
            }

            if (!ReadComponentSchedulingParticipation(ref vmxComponentContainer, compoundXmlFile))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't determine scheduling participation for components at {0}", compoundXmlFile);
                return readResult;
            }                  

            // Validation runs last so it sees the complete, flagged list.
            if (!ValidateComponentList(ref vmxComponentContainer, compoundXmlFile))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Compoenent list from {0} is not valid!", compoundXmlFile);
                return readResult;
            }

            // Only here is the result built with the container and true.
            return new VCResult<IMWComponentContainer>(vmxComponentContainer, true);
        }
        #endregion

        #region private functions

        /// <summary>
        /// Validates the component configs.       
        /// </summary>
        /// <param name="vmxComponentContainer">The VMX component container.</param>
        /// <param name="xmlFilePath">Path to the xml config file.</param>
        /// <returns>true if valid</returns>
        private bool ValidateComponentList(ref VMxComponentContainer vmxComponentContainer, string xmlFilePath)
        {
            // The path is only checked for blank text here; the load order check below uses the
            // container alone.
            if (string.IsNullOrWhiteSpace(xmlFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Path to config file is not valid!");
                return false;
            }

            // Check if components have unique loadOrder
            var enumerator = vmxComponentContainer.GetAscendingLoadOrderIterator();
            // Starting at 0 under strict greater-than rejects repeats and any order not above
            // zero. Orders 1, 3, 5 pass. Orders 1, 3, 3 fail at the second 3, and a first order of
            // 0 fails at once.
            int lastValue = 0;
            while (enumerator.MoveNext())
            {
                IMWComponent vmxComponent = enumerator.Current;
                // A null entry ends validation with false instead of failing on the Info access
                // below.
                if (vmxComponent == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component info!");
                    return false;
                }
                if (lastValue >= vmxComponent.Info.LoadOrder)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid load order!");
                    return false;
                }
                lastValue = vmxComponent.Info.LoadOrder;
            }

            return true;
        }


        /// <summary>
        /// Read scheduling flags from compository.XML and add to components
        /// </summary>
        /// <param name="vmxComponentContainer">Container for component vector</param>
        /// <param name="xmlFilePath">Path to the xml file.</param>
        /// <returns></returns>
        private bool ReadComponentSchedulingParticipation(ref VMxComponentContainer vmxComponentContainer, string xmlFilePath)
        {
            // The reader gets the container so it can check the scheduling settings against the
            // components read earlier.
            VMxXmlSchedulerSettingReader xmlSchedulerSetting = new VMxXmlSchedulerSettingReader(vmxComponentContainer);
            VMxXmlSchedulerSettingReaderResult schedulingReaderResult = xmlSchedulerSetting.ReadAndValidateSchedulingSettings(xmlFilePath);
           
            // A failed scheduling read fails the whole list, even though every component was
            // loaded.
            if (!schedulingReaderResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read scheduling settings");
                return false;
            }

            // Each scheduling element sets IsScheduled on every component whose name matches its
            // ModuleName exactly. Select is lazy, so Count() is what makes the assignments run.
            // Names that match no component are skipped without a trace, and unnamed components
            // keep their IsScheduled value unchanged.
            foreach (VMxXmlSchedulingElement schedulingItem in schedulingReaderResult.XmlSchedulingElements)
            {
                  // Throw the result away.... 
                  vmxComponentContainer.Where(i => i.Info.Name == schedulingItem.ModuleName).Select(i => i.Info.IsScheduled = true).Count();               
            }

            return true;
        }

        /// <summary>
        /// Reads the component list from the config file
        /// </summary>
        /// <param name="vmxComponentContainer">Container for component vector</param>
        /// <param name="xmlFilePath">Path to the xml config file</param>
        /// <returns>true if list could be read</returns>
        private bool ReadComponentListFromFile(ref VMxComponentContainer vmxComponentContainer, string xmlFilePath)
        {
            // A blank path is refused before any file access.
            if (string.IsNullOrWhiteSpace(xmlFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "xml file path is null");
                return false;
            }
            // Although passed by ref, the container is never replaced here; components are only
            // added to it.
            if (vmxComponentContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(),"Can't access component container!");
                return false;
            }
            if (_backendService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }
            // This directory is the base that each module's relative path attribute is combined
            // with.
            IVCResult<string> backendPathRes = _backendService.GetCurrentBackendPath();
            if (!backendPathRes.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get config file of backend!");
                return false;
            }

            // The directory must exist on disk, so a backend that is configured but not installed
            // stops reading here.
            if (string.IsNullOrWhiteSpace(backendPathRes.Value) || !Directory.Exists(backendPathRes.Value))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cant access cnc software!");
                return false;
            }

            // The settings helper is given the type of a VMxDomainAssemblyTypeHelper instance
            // along with the file path.
            VMxDomainAssemblyTypeHelper vmxDomainAssemblyTypeHelper = new VMxDomainAssemblyTypeHelper();
            VCSettingXmlFileHelper vcBackendSettingXmlFileHelper = new VCSettingXmlFileHelper(xmlFilePath, vmxDomainAssemblyTypeHelper.GetType());
            // The XPath navigator has to be initialised before Select can be used.
            if (!vcBackendSettingXmlFileHelper.InitXPathNavigator().Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "XML Config file {0} init failed!", xmlFilePath);
                return false;
            }

            // Selects every module element directly under modules below the siemens840evovc root.
            IVCResult<XPathNodeIterator> xmlNodeIteratorResult = vcBackendSettingXmlFileHelper.Select("/siemens840evovc/modules/module");
            if (!xmlNodeIteratorResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "XML Config node is not valid!");
                return false;
            }

            // The result of each insert is ignored. A module whose path cannot be combined or
            // whose library fails to load is left out, the loop goes on, and the method still
            // returns true.
            foreach (XPathNavigator item in xmlNodeIteratorResult.Value)
            {
                InsertNewComponentInContainer(ref vmxComponentContainer, backendPathRes.Value, item);
            }

            return true;
        }

        /// <summary>
        /// Inserts the new component in container. 
        /// </summary>
        /// <param name="vmxComponentContainer">The VMx component container.</param>
        /// <param name="backendPath">The backend path.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private bool InsertNewComponentInContainer(ref VMxComponentContainer vmxComponentContainer, string backendPath, XPathNavigator item)
        {
            // Path Combine
            ISUResult<string> combinePathAndDllName = new SUPath().Combine(backendPath, item.GetAttribute("path", string.Empty));
            // A failed combine leaves the module out and traces both the base and the attribute.
            if (!combinePathAndDllName.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error getting component path {0}: {1}!", backendPath, item.GetAttribute("path", string.Empty));
                return false;
            }

            // Checked here because the handler is needed by both the component info and the
            // component.
            if (_sampleDataChangeHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Name, path, load order and timeout all come from attributes of the module node. The
            // load order set here is what ValidateComponentList later checks for strict increase.
            MWComponentInfo mwComponentInfo = new MWComponentInfo(_sampleDataChangeHandler)
            {
                Name = item.GetAttribute("name", string.Empty),
                Path = combinePathAndDllName.Value,
                LoadOrder = VCTypeStringConverter.ToInt32(item.GetAttribute("loadorder", string.Empty)),
                Timeout = VMxTimeoutToUIntConverter.FromString(item.GetAttribute("timeout", string.Empty))
            };

            // A component whose info is not usable is not added, yet the method still returns
            // true, so such modules drop out of the list without an error trace.
            if (mwComponentInfo.IsUsable)
            {
                // Add component data to component vector
                VMxComponent vmxAddComponent = new VMxComponent(
                    _eventService,
                    mwComponentInfo,
                     _sampleDataChangeHandler);
                // The library is loaded while the component is constructed, and a failed load
                // leaves this module out of the container.
                if (!vmxAddComponent.IsComponentLoaded)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not load component library for {0}", mwComponentInfo.Name);
                    return false;
                }
                // Components are added in document order; the container's load order iterators are
                // used for any later ordering.
                vmxComponentContainer.Add(vmxAddComponent);
            }
            return true;
        }

        #endregion
    }
}
