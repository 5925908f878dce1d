/*
 * Runs a WCF service that lets clients take part, step by step, in the simulation cycle of a named
 * module. The service keeps a two-level map from module name to client name to a
 * VMxRealtimeEventSyncronisation object. RegisterForRealtimeEvents creates an entry and its sync
 * objects and returns that object to the client. When a VMxComponentCycleDone event arrives,
 * OnVCEvent finds the clients of the component that is scheduled at that moment. For each one it
 * signals ExecuteDone and then blocks until the client signals TransactDone. Registration calls
 * and the event thread share the map under a lock on the map itself.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// InstanceContextMode.Single means one instance serves every call, so concurrent WCF calls and
    /// the event thread all reach the same dictionary, which is why it is locked.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, IgnoreExtensionDataObject = true)]
    [MWErrorBehaviorAttribute(typeof(MWServiceErrorHandler))]
    internal class VMxRealtimeEventService: IVMxEventListener, IVMxRealtimeEventServiceV1, IDisposable
    {
        /// <summary>
        /// Outer key is the module name and inner key the client name. The field is not readonly
        /// because Dispose sets it to null.
        /// </summary>
        private VCDictionary<string, VCDictionary<string, VMxRealtimeEventSyncronisation>>    _eventSyncronisationDictionary = new VCDictionary<string, VCDictionary<string, VMxRealtimeEventSyncronisation>>();
        private readonly IMWBackendServiceProvider _backendServiceProvider;
        private readonly IVMxComponentServiceV1 _componentService;
        private bool disposedValue;

        public VMxRealtimeEventService(IMWBackendServiceProvider backendServiceProvider, IMWComponentService componentService)
        {
            _backendServiceProvider = backendServiceProvider;
            // Of the component service only IsKnownComponent is used, to reject registrations for
            // modules it does not know.
            _componentService       = componentService;
        }

        /// <summary>
        /// Register for realtime events of specific module
        /// </summary>
        /// <param name="moduleName">unique module name</param>
        /// <param name="uniqueClientName">unique identificator string</param>
        /// <returns>instance of syncronisationObject</returns>
        public IVCResult<IVMxRealtimeEventSyncronisationV1> RegisterForRealtimeEvents(string moduleName, string uniqueClientName)
        {
            // Each refusal is traced and returns a VCResult built with no arguments. The success
            // path instead passes the sync object and true.
            if (String.IsNullOrWhiteSpace(moduleName) || String.IsNullOrWhiteSpace(uniqueClientName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Input error -> argument is empty!");
                return new VCResult<IVMxRealtimeEventSyncronisationV1>();
            }
            if (_componentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Component service not known");
                return new VCResult<IVMxRealtimeEventSyncronisationV1>();
            }

            // Only modules known to the component service can get a sub-dictionary, so a
            // misspelled module name never creates an empty entry.
            if (!_componentService.IsKnownComponent(moduleName))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "unknown component registered for realtime events! --> {0}",
                                moduleName);
                return new VCResult<IVMxRealtimeEventSyncronisationV1>();
            }
            // Locked until the sync objects exist, as the scheduler's thread reads the dictionary.
            lock (_eventSyncronisationDictionary)
            {
                // Fails for a duplicate client name under the same module, so registering twice
                // does not replace or reset the existing sync object.
                if (!AddEntryToSyncDictionary(moduleName, uniqueClientName))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error: register event! --> module: {0} client: {1}",
                                    moduleName, uniqueClientName);
                    return new VCResult<IVMxRealtimeEventSyncronisationV1>();
                }

                // If creating the sync objects fails, the entry is disposed and removed again, so a
                // retry with the same names is not refused as a duplicate.
                if (!_eventSyncronisationDictionary[moduleName][uniqueClientName].CreateSyncObjects())
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error: create sync objects! --> module: {0} client: {1}",
                                    moduleName, uniqueClientName);
                    _eventSyncronisationDictionary[moduleName][uniqueClientName].Dispose();
                    _eventSyncronisationDictionary[moduleName].Remove(uniqueClientName);
                    return new VCResult<IVMxRealtimeEventSyncronisationV1>();
                }
                // The client gets the same instance that the dictionary holds, so a later
                // UnregisterForRealtimeEvents disposes the object this client is using.
                return new VCResult<IVMxRealtimeEventSyncronisationV1>
                    (_eventSyncronisationDictionary[moduleName][uniqueClientName], true);
            }
        }

        /// <summary>
        /// unregister for realtime events
        /// </summary>
        /// <param name="moduleName">unique module name</param>
        /// <param name="uniqueClientName">unique identificator string</param>
        /// <returns>success</returns>
        public bool UnregisterForRealtimeEvents(string moduleName, string uniqueClientName)
        {
            // A null moduleName is refused before it reaches ContainsKey, which would throw.
            if (moduleName == null || !_eventSyncronisationDictionary.ContainsKey(moduleName) || String.IsNullOrWhiteSpace(uniqueClientName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Error unregister realtime event (moduleName) -> event not found!");
                return false;
            }
            // Both lookups run before the lock is taken. Only the dispose and remove are done
            // under it.
            if (!_eventSyncronisationDictionary[moduleName].ContainsKey(uniqueClientName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Error unregister realtime event (uniqueClientName) -> event not found!");
                return false;
            }
            lock (_eventSyncronisationDictionary)
            {
                _eventSyncronisationDictionary[moduleName][uniqueClientName].Dispose();
                // The module's sub-dictionary stays after its last client is removed. For that
                // module GetRegisteredClients then returns an empty array instead of null, and the
                // cycle handler does nothing.
                return _eventSyncronisationDictionary[moduleName].Remove(uniqueClientName);
            }
        }

        #region private functions

        /// <summary>
        /// handle simulation cycle change event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="args">private args object</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // Events are delivered with a sender, but only the args are read. Of the event types,
            // only VMxComponentCycleDone leads to any work and the others fall through the switch.
            if (args == null || args.Event == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.VMxComponentCycleDone:
                    if (!CheckAndHandleComponentCycleDoneEvent())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to check and handle component events!");
                    }
                    break;
            }
        }

        private bool CheckAndHandleComponentCycleDoneEvent()
        {
            // Any null link in this chain gives null, which is then reported as an error instead
            // of throwing.
            string currentComponent = _backendServiceProvider?.SchedulingService?.CurrentScheduledComponent?.Info?.Name;
            if (String.IsNullOrWhiteSpace(currentComponent))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access current scheduled component name!");
                return false;
            }

            VMxRealtimeEventSyncronisation[] clients;
            try
            {
                // The copy is iterated without holding the lock. Registration and unregistration
                // can therefore proceed while this thread is blocked waiting on a client.
                clients = GetRegisteredClients(currentComponent);
                if (clients == null)
                {
                    //has no events registered on this component name
                    //nothing to do here
                    return true;
                }
            }
            catch (ArgumentNullException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "CheckAndHandleComponentCycleDoneEvent --> ArgumentNullException: {0}", ex.ToString());
                return false;
            }

            // Clients are handled one after another in array order. With three clients the cycle
            // needs three full handshakes before this method returns. The first exception ends the
            // loop, so clients after it are not signalled in this cycle.
            foreach (var item in clients)
            {
                // SignalAndWait sets ExecuteDone and waits on TransactDone as one operation, with
                // no timeout. It returns only after the client signals TransactDone, so a client
                // that never answers keeps this thread blocked.
                try
                {
                    //waithandle is in this form ok
                    WaitHandle.SignalAndWait(item.SyncElementExecuteDone.GetWaitHandle(), item.SyncElementTransactDone.GetWaitHandle());
                }
                catch (ArgumentNullException ex)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error at realtime event syncronisation " +
                   "--> ArgumentNullException: {0}", ex.ToString());
                    return false;
                }
                catch (NotSupportedException ex)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error at realtime event syncronisation " +
                   "--> NotSupportedException: {0}", ex.ToString());
                    return false;
                }
                catch (InvalidOperationException ex)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error at realtime event syncronisation " +
                   "--> InvalidOperationException: {0}", ex.ToString());
                    return false;
                }
                catch (AbandonedMutexException ex)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error at realtime event syncronisation " +
                   "--> AbandonedMutexException: {0}", ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A copy of the clients registered for the module, or null if it has no entry: the
        /// scheduler's thread reads them while WCF threads register and unregister.
        /// </summary>
        private VMxRealtimeEventSyncronisation[] GetRegisteredClients(string moduleName)
        {
            lock (_eventSyncronisationDictionary)
            {
                VCDictionary<string, VMxRealtimeEventSyncronisation> clients;
                // moduleName is never null here because the caller has already rejected blank
                // names. The ToArray snapshot is taken while the lock is held.
                return _eventSyncronisationDictionary.TryGetValue(moduleName, out clients) ? clients.Values.ToArray() : null;
            }
        }

        /// <summary>
        /// responsible for creation of VMxRealtimeEventSyncronisation object from moduleName and uniqueClientName
        /// </summary>
        /// <param name="moduleName">name of VMx module</param>
        /// <param name="uniqueClientName">unique client name</param>
        /// <returns>success</returns>
        private bool AddEntryToSyncDictionary(string moduleName, string uniqueClientName)
        {
            // Repeats the public method's argument checks so this method also refuses blank names
            // when it is called on its own.
            if (String.IsNullOrWhiteSpace(moduleName) || String.IsNullOrWhiteSpace(uniqueClientName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Input error argument is empty!");
                return false;
            }
            try
            {
                // Example: registering ("A","c1") creates sub-dictionary "A" with one entry.
                // Registering ("A","c2") adds a second entry. Registering ("A","c1") again returns
                // false.
                if (_eventSyncronisationDictionary.ContainsKey(moduleName))
                {
                    if (_eventSyncronisationDictionary[moduleName].ContainsKey(uniqueClientName))
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(),
                            "unique syncronisation object already exists! --> module: {0} client: {1}",
                           moduleName, uniqueClientName);
                        return false;
                    }
                    _eventSyncronisationDictionary[moduleName].Add(uniqueClientName,
                                                                   new VMxRealtimeEventSyncronisation(moduleName, uniqueClientName));
                    return true;
                }
                //moduleName not known --> create new sub dictionary
                _eventSyncronisationDictionary.Add(moduleName, new VCDictionary<string, VMxRealtimeEventSyncronisation>());
                //and add new entry
                _eventSyncronisationDictionary[moduleName].Add(uniqueClientName, new VMxRealtimeEventSyncronisation(moduleName,
                                                                                                                    uniqueClientName));
            }
            catch (ArgumentNullException ex)
            {
                // ArgumentNullException derives from ArgumentException, so it must be caught
                // first. With the order reversed, the compiler rejects the unreachable catch.
                VMxBTracer.Text(SLBTraceLevelProvider.Err(),
                    "VMxRealtimeEventService -> ArgumentNullException: {0}", ex.ToString());
                return false;
            }
            catch (ArgumentException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(),
                      "VMxRealtimeEventService -> ArgumentException: {0}", ex.ToString());
                return false;
            }
            return true;
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// disposedValue makes repeated calls do nothing. With disposing false only the flag is
        /// set, since no unmanaged state is held directly.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_eventSyncronisationDictionary != null)
                    {
                        // Every sync object of every module is disposed, including those of
                        // clients that never unregistered. This loop does not take the dictionary
                        // lock.
                        foreach (var item in _eventSyncronisationDictionary)
                        {
                            foreach (var sync in item.Value)
                            {
                                //dispose every root of syncronisation object
                                sync.Value.Dispose();
                            }
                        }
                    }
                    // After this, methods that use the dictionary would dereference null, so the
                    // instance must not be used once disposed.
                    _eventSyncronisationDictionary = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // The class has no finalizer, so there is nothing to suppress after disposing.
            Dispose(true);
        }
        #endregion
    }
}
