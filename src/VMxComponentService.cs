/*
 * Reads and validates the component list, then forwards lifecycle commands (join, boot, start,
 * stop, shutdown, teardown, disown, project load and save) to a loader built over that list. Load
 * must succeed first, because it sets both the component container and the loader that almost
 * every other method checks or uses. A ticket dispenser hands out component ids in load order, and
 * TeardownComponents resets it. A single subscribed client callback is told about each component
 * as it gets an id, and is told to clear its list on teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
  /// <summary>
  /// With a single instance context, one object serves every client. So the loader, the container
  /// and the one callback channel are shared by all callers. Turning off the synchronization
  /// context keeps calls from being marshalled onto a UI thread.
  /// </summary>
  [MWErrorBehavior(typeof(MWServiceErrorHandler))]
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IgnoreExtensionDataObject = true, IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
  public sealed class VMxComponentService : IMWComponentService, IVMxComponentServiceV1, IMWComponentServiceCallbackProvider
  {
    private readonly IMWEventService       _eventService;
    private readonly IMWBackendService     _backendService;
    /// <summary>
    /// The service creates and owns this dispenser rather than receiving it.
    /// AssignAndDistributeComponentIds draws ids from it, and TeardownComponents resets it.
    /// </summary>
    private readonly IMWTicketDispenser    _componentTicketDispenser;
    private readonly IMWServiceProvider    _serviceProvider;
    /// <summary>
    /// Stays null until Load reads the component list successfully.
    /// </summary>
    private          IMWComponentContainer _componentContainer;

    public IMWComponentContainer Components
    {
      get { return _componentContainer; }
      private set { _componentContainer = value; }
    }

    /// <summary>
    /// Null until Load gets past reading the list, and set back to null after a successful Unload;
    /// the loader-based methods check for this.
    /// </summary>
    private VMxComponentLoader _componentLoader;

    /// <summary>
    /// Holds at most one subscriber; a second Subscribe replaces the first channel.
    /// </summary>
    public IVMxComponentServiceCallbackV1 ComponentServiceCallback { get; private set; }

    public VMxComponentService(IMWEventService eventService, IMWBackendService backendService, IMWServiceProvider serviceProvider)
    {
      _componentTicketDispenser = new VMxTicketDispenser(); 
      _eventService              = eventService;
      _backendService            = backendService;
      _serviceProvider           = serviceProvider;
    }

    public bool Load()
    {
      // A missing service provider passes a null sample-data callback to the reader instead of
      // throwing.
      VMxComponentReader componentReader = new VMxComponentReader(_eventService, _backendService, _serviceProvider?.SampleDataChangedCallback);

      var componentResult = componentReader.ReadAndValidateComponentList();
      // A failed read fails the load; no loader is built over an old or missing list.
      if (!componentResult.Succeeded)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to read component list!");
        return false;
      }
      // The container is stored before joining, so a failed JoinAll still leaves both Components
      // and the loader set.
      Components = componentResult.Value;

      _componentLoader = new VMxComponentLoader(Components);

      // Load Managed Components
      if (!_componentLoader.JoinAll())
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Failed to join components!");
        return false;
      }
      VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Components has been joined.");

      return true;
    }

    public bool Unload()
    {
      if (!_componentLoader.DisownAll())
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Failed to disown components!");
        return false;
      }
      // After Unload, loader-based methods return false, but Components is still set, so
      // StartComponent and StopComponent by id still reach the components.
      _componentLoader = null;
      VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Components have been unloaded.");

      return true;
    }

    public bool StartComponents()
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "No component loader available!");
        return false;
      }
      return _componentLoader.StartAll();

    }
    /// <summary>
    /// Goes through the container, not the loader, so it needs only a loaded list and a component
    /// with a matching id.
    /// </summary>
    public bool StartComponent(uint componentId)
    {
      if(_componentContainer == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
        return false;
      }
      IMWComponent component = _componentContainer.GetComponentById(componentId);
      if(component == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Unable to get component!");
        return false;
      }
      return component.StartComponent();
    }

    public bool StopComponents()
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.StopAll();
    }
    public bool StopComponent(uint componentId)
    {
      if (_componentContainer == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
        return false;
      }
      IMWComponent component = _componentContainer.GetComponentById(componentId);
      if (component == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return component.StopComponent();
    }

    public bool AssignAndDistributeComponentIds()
    {
      // Assign unique component ids and set up component event sender callbacks
      if (Components == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access components!");
        return false;
      }

      // Ids are issued in ascending load order, so the first component in load order gets the
      // first ticket.
      IEnumerator<IMWComponent> iter = Components.GetAscendingLoadOrderIterator();
      while (iter.MoveNext())
      {
        var result = _componentTicketDispenser.GetTicket();
        if (!result.Succeeded)
        {
          // Aborting here leaves the earlier components with their new ids, already reported to
          // the callback.
          VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to create ticket for component {0}", iter.Current.ToString());
          return false;
        }
        iter.Current.Info.Id = result.Value;

        // Add Component to call back list

        if (ComponentServiceCallback != null)
        {
          // Only a client that is subscribed at this moment learns of the components; one that
          // subscribes later gets no replay.
          ComponentServiceCallback.AddComponent(iter.Current.Info.Name, iter.Current.Info.Id, iter.Current.Info.IsScheduled);
        }
      }

      // The loader step runs only after every component in the container has its ticket id.
      if (!_componentLoader.AssignUniqueIdForAll())
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "AssignUniqueIdForAll failed!");
        return false;
      }      

      return true;
    }

    public bool BootComponents()
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.BootAll();
    }
    public bool ShutdownComponents()
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.ShutdownAll();
    }

    public bool LoadComponents(string strProjectFile)
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.LoadAll(strProjectFile);
    }
    public bool SaveComponents(string strProjectFile)
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.SaveAll(strProjectFile);
    }

    public bool TeardownComponents()
    {
      // The subscriber's list is cleared before the loader check, so it is cleared even when
      // teardown then fails.
      if (ComponentServiceCallback != null)
      {
        ComponentServiceCallback.ResetComponentList();
      }

      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      // The dispenser is reset before teardown, so the next id assignment draws from a fresh
      // dispenser.
      _componentTicketDispenser.Reset();
      return _componentLoader.TeardownAll();
    }

    public bool RegisterCallback(IMWComponentEventSender componentEventSender)
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.RegisterCallbackForAll(componentEventSender);
    }

    public bool ConfigureComponentTimeouts()
    {
      if (_componentLoader == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No component loader available!");
        return false;
      }
      return _componentLoader.ConfigureTimeoutsForAll();
    }

    public IMWComponentContainer GetComponentList()
    {
      return Components;
    }

    /// <summary>
    /// OperationContext.Current exists only while a WCF operation is running. The callback channel
    /// also needs a duplex contract, so calling this outside such a call just logs and returns.
    /// </summary>
    public void Subscribe()
    {
      if (OperationContext.Current == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "A client tried to subscribe, but can't get Operationcontext");
        return;
      }
      ComponentServiceCallback = OperationContext.Current.GetCallbackChannel<IVMxComponentServiceCallbackV1>();
      if(ComponentServiceCallback==null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Someone subscribed but couldnt get callback channel");
        return;
      }
    }
    /// <summary>
    /// Clears the single shared callback whichever client calls, not only the one that subscribed.
    /// </summary>
    public void Unsubscribe()
    {
      if (ComponentServiceCallback == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Someone unsubscribed but there isnt anyone subscribed in the first place");
        return;
      }
      ComponentServiceCallback = null;
    }

    /// <summary>
    /// Any failure returns a default-constructed result. A component whose name is null, empty or
    /// only whitespace, such as "   ", counts as a failure just like an unknown id.
    /// </summary>
    public IVCResult<string> GetComponentNameById(uint componentId)
    {
      IMWComponent component = Components?.GetComponentById(componentId);
      if (component == null)
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not find component with id: {0}", componentId);
        return new VCResult<string>();
      }

      if (string.IsNullOrWhiteSpace(component.Info?.Name))
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get name of component with id: {0}", componentId);
        return new VCResult<string>();
      }

      return new VCResult<string>(component.Info.Name, true);
    }

    public IMWComponent GetComponentByName(string componentName)
    {
      // This does not null-check Components, so calling it before a successful Load throws.
      return Components.GetComponentByName(componentName);
    }

    public bool IsKnownComponent(string componentName)
    {
      // Returns false rather than throwing when no component list has been loaded.
      return Components != null && Components.IsKnownComponent(componentName);
    }

    public IVCResult<IList<IVMxSampleDataEntryV1>> GetChangedSampleItems()
    {
      // Returns a default-constructed result when there is no service provider or it has no sample
      // data manager; otherwise the manager's change set is returned as is.
      if (_serviceProvider?.SampleDataManager == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access Component Change Manager");
        return new VCResult<IList<IVMxSampleDataEntryV1>>();
      }
      return _serviceProvider.SampleDataManager.GetChangeSetList();
    }
  }

}
