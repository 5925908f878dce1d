/*
 * Reads the backend's scheduling configuration and exposes it in two forms: a strategy value and a
 * container of scheduling elements bound to live components. Both public methods go through
 * GetXmlSchedulerSettingReaderResult. That method gets the current backend config file and has it
 * read and validated against the component list. Each call repeats this lookup and validation, and
 * the injected service provider is the only shared state. Failures are traced and returned as null
 * or Undefined instead of being thrown.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// This class is used to access the Scheduling settings
	/// </summary>
	public class VMxSchedulingSettings : IMWSchedulingSettings
	{
		/// <summary>
		/// May be null; each use is guarded by a null check or null-conditional access, so a
		/// missing provider leads to the traced failure paths.
		/// </summary>
		private readonly IMWServiceProvider _serviceProvider;

		/// <summary>
		/// CTor
		/// </summary>
		/// <param name="serviceProvider">The service provider used to access needed services</param>
		public VMxSchedulingSettings(IMWServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
		}
		
		/// <summary>
		/// Read all configured scheduling elements.
		/// </summary>
		/// <returns>All configured scheduling elements</returns>
		public MWSchedulingElementContainer GetSchedulingElements()
		{
			var schedulerSettingsResult = GetXmlSchedulerSettingReaderResult();
			if (!schedulerSettingsResult.Succeeded)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read scheduling settings");
				// Null, not an empty container, tells callers the settings could not be read at
				// all.
				return null;
			}

			return ReadSchedulingElements(schedulerSettingsResult.Value.XmlSchedulingElements);
		}

		/// <summary>
		/// Read the used scheduling strategy.
		/// </summary>
		/// <returns>The scheduling strategy</returns>
		public MWSchedulerStrategyEnum GetSchedulingStrategy()
		{
			var schedulerSettingsResult = GetXmlSchedulerSettingReaderResult();
			if (!schedulerSettingsResult.Succeeded)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read scheduling settings");
				return MWSchedulerStrategyEnum.Undefined;
			}

			return schedulerSettingsResult.Value.SchedulingStrategy;
		}

		private MWSchedulingElementContainer ReadSchedulingElements(VMxXmlSchedulingElementContainer xmlSchedulingElements)
		{
			// The component list is fetched again here, separately from the one the reader
			// validated against, so the service is checked again before use.
			if (_serviceProvider?.ComponentService == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return null;
			}

			var componentContainer = _serviceProvider.ComponentService.GetComponentList();
			if (componentContainer == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component list!");
				return null;
			}

			MWSchedulingElementContainer schedulingSetupContainer = new MWSchedulingElementContainer();

			foreach (VMxXmlSchedulingElement xmlSchedulingElement in xmlSchedulingElements)
			{
				// Elements naming an unknown module are traced as warnings and dropped, so the
				// result can hold fewer elements than configured, or none.
				IMWComponent component = componentContainer.GetComponentByName(xmlSchedulingElement.ModuleName);
				if (null == component)
				{
					VMxBTracer.Text(SLBTraceLevelProvider.Wrn(), "Component {0} not found, skipped!", xmlSchedulingElement.ModuleName);
				}
				else
				{
					// The event service may be null here and is passed through unchanged.
					schedulingSetupContainer.Add(new VMxSchedulingElement(component, xmlSchedulingElement.Priority, xmlSchedulingElement.Period, _serviceProvider?.EventService));
				}
			}

			return schedulingSetupContainer;
		}

		private VCResult<VMxXmlSchedulerSettingReaderResult> GetXmlSchedulerSettingReaderResult()
		{
			// Both services are needed: the backend supplies the config file string, and the
			// component list is handed to the reader for validation.
			if (_serviceProvider?.ComponentService == null || _serviceProvider?.BackendService == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
				return new VCResult<VMxXmlSchedulerSettingReaderResult>();
			}

			IVCResult<string> configFileResult = _serviceProvider.BackendService.GetCurrentBackendConfigFile();
			if (!configFileResult.Succeeded)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get config file of backend!");
				return new VCResult<VMxXmlSchedulerSettingReaderResult>();
			}

			string       configFile             = configFileResult.Value;
			IMWComponentContainer                    componentContainer     = _serviceProvider.ComponentService.GetComponentList();
			VMxXmlSchedulerSettingReader             xmlSchedulingSetup     = new VMxXmlSchedulerSettingReader(componentContainer);
			VMxXmlSchedulerSettingReaderResult       schedulerSettingsResult = xmlSchedulingSetup.ReadAndValidateSchedulingSettings(configFile);

			// The reader's own Succeeded flag becomes the wrapper's, so a validation failure
			// reaches callers even though the reader result is still attached.
			return new VCResult<VMxXmlSchedulerSettingReaderResult>(schedulerSettingsResult, schedulerSettingsResult.Succeeded);
		}
	}
}
