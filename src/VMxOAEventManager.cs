/*
 * Turns raw controller event bit masks into registered OA event ids and hands them to an OA
 * station. On each post-component-run notification, OnVCEvent checks whether the component just
 * scheduled is the NCK or the PLC source, reads that source's 64-bit event word, maps it to event
 * ids and keeps only those found in RegisteredEvents. Ids pile up in a shared collection until
 * ClearOcurredEvents is called. CollectControllerEvents pushes the current collection to the
 * station, so callers collect through run notifications first, then push, then clear.
 */
using System;
using System.Collections.Generic;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Class used to manage VMx events which occured during simulation.
    /// </summary>
    public class VMxOAEventManager : IVMxEventListener
    {
        private readonly IMWBackendServiceProvider _backendServiceProvider;
        private readonly IMWOAStation _vmxOAStation;
        private readonly IMWOADataDictionaryAccessService _dataDictionaryAccessService;

        private readonly IMWEventService _eventService;
        /// <summary>
        /// Filled only by AddOccuredEventsIfRegistered and emptied only by ClearOcurredEvents, so
        /// ids from several component runs accumulate here.
        /// </summary>
        private readonly VMxOAEventCollection _occuredEvents;
        /// <summary>
        /// The component name given here is also what CheckAndCollectComponentEvents compares with
        /// the scheduled component's name to pick this source.
        /// </summary>
        private readonly VMxOAEventManagerSource _nckControllerEventSource;
        private readonly VMxOAEventManagerSource _plcControllerEventSource;

        public VMxOAEventManager(IMWOAStation vmxOAStation, 
                                 IMWServiceProvider serviceProvider)
        {
            _vmxOAStation = vmxOAStation;
            // A null service provider leaves all three services null. Later calls then log and
            // return false instead of throwing.
            _backendServiceProvider = serviceProvider?.BackendServiceProvider;
            _eventService = serviceProvider?.EventService;
            _dataDictionaryAccessService = serviceProvider?.DataDictionaryAccessService;
            _occuredEvents = new VMxOAEventCollection();
            // Acts as a filter that starts empty, so nothing is collected until ids are inserted
            // into it.
            RegisteredEvents = new VMxOAEventCollection();
            _nckControllerEventSource = new VMxOAEventManagerSource("simNCK", _dataDictionaryAccessService);
            _plcControllerEventSource = new VMxOAEventManagerSource("PLCSimAdv", _dataDictionaryAccessService);
        }

        /// <summary>
        /// Container with all the events that are registered.
        /// </summary>
        public VMxOAEventCollection RegisteredEvents { get; private set; }

        /// <summary>
        /// Function used to check if there is any event that has arisen.
        /// </summary>
        /// <returns>If there is any element in the list.</returns>
        public bool HasEventsToAnswer()
        {
            return !_occuredEvents.IsEmpty();
        }

        /// <summary>
        /// Function used to clear all collected events.
        /// </summary>
        public void ClearOcurredEvents()
        {
            _occuredEvents.RemoveAll();
        }

        /// <summary>
        /// Function used to collect all occured events.
        /// </summary>
        /// <returns>If the collect is successful</returns>
        public bool CollectControllerEvents()
        {
            if (_occuredEvents == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access occured event container!");
                return false;
            }
            // Performs no reading itself. It only forwards what earlier OnVCEvent calls gathered.
            if (!CheckAndUpdateEventsDictionaryElement())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to update events dictionary element!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function used to receive an event from the services.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (args?.Event is null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            // Only the post-component-run type is handled. Every other event type is ignored
            // without a trace.
            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.VMXEVT_POST_COMPONENT_RUN:
                    {
                        if(!CheckAndCollectComponentEvents())
                            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to check and collect component events!");
                        break;
                    }
            }
        }


        /// <summary>
        /// Function used for retrieving component events.
        /// </summary>
        /// <returns>If thre retrieving of events is successfully and If events are retrieved.</returns>
        public bool CheckAndCollectComponentEvents()
        {
            if (_backendServiceProvider?.SchedulingService == null || _dataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service and/or provider!");
                return false;
            }
            // The component that just ran decides which controller's event word is read during
            // this notification.
            var currentComponent = _backendServiceProvider.SchedulingService.CurrentScheduledComponent;
            if (currentComponent == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access current scheduled component!");
                return false;
            }
            // A component matching neither source name reads nothing and still returns true.
            if (_nckControllerEventSource.ComponentName == currentComponent.Info.Name)
            {
                if (!ReadAndCollectNCKCOntrollerEvents())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read nck controller event!");
                    return false;
                }
            }
            else if(_plcControllerEventSource.ComponentName == currentComponent.Info.Name)
                if (!ReadAndCollectPLCControllerEvent())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read nck controller event!");
                    return false;
                }
            return true;
        }


        private bool ReadAndCollectPLCControllerEvent()
        {
            if (_plcControllerEventSource == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access plc controller event source!");
                return false;
            }
            // A failed read stops here, so nothing from this run is added.
            IVCResult<ulong> controllerEvent = _plcControllerEventSource.ReadEvent();
            if (!controllerEvent.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read plc event!");
                return false;
            }
            // The raw word is first mapped to a list of event ids, then filtered against
            // RegisteredEvents.
            if (!AddOccuredEventsIfRegistered(GetPLCOAEventsFromPLCControllerEvent(controllerEvent.Value)))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to add occurred event!");
                return false;
            }

            return true;
        }

        private bool ReadAndCollectNCKCOntrollerEvents()
        {
            if (_nckControllerEventSource == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access nck controller event source!");
                return false;
            }
            IVCResult<ulong> controllerEvent = _nckControllerEventSource.ReadEvent();
            if (!controllerEvent.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read nck event!");
                return false;
            }

            if (!AddOccuredEventsIfRegistered(GetNCKOAEventsFromNCKControllerEvent(controllerEvent.Value)))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to add occurred event!");
                return false;
            }
            return true;
        }



        private bool AddOccuredEventsIfRegistered(List<ulong> occouredEvents)
        {
            if (RegisteredEvents == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to access resisted events!");
                return false;
            }

            if (_occuredEvents == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to access occurred event container!");
                return false;
            }

            foreach (var eventId in occouredEvents)
            {
                // Zero (unknown) and any id not in RegisteredEvents are dropped without being
                // reported.
                if (eventId != VMxOAEvents.VMXOA_EVENT_UNKNOWN && RegisteredEvents.Contains(eventId))
                {
                    _occuredEvents.Insert(eventId);
                }
            }

            return true;
        }

        private bool CheckAndUpdateEventsDictionaryElement()
        {
            if (_occuredEvents == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to access occurred event container!");
                return false;
            }
            // With nothing collected, the method returns success without calling the station.
            if (_occuredEvents.IsEmpty())
            {
                return true;
            }

            if (_vmxOAStation == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to access vmx oa station!");
                return false;
            }
            // The collection is not emptied here, so the same ids are sent again on the next call
            // unless ClearOcurredEvents runs in between.
            if (!_vmxOAStation.SetEvents(_occuredEvents.GetEnumerator()))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to set event vmx oa station!");
                return false;
            }

            return true;
        }

        private List<ulong> GetNCKOAEventsFromNCKControllerEvent(ulong nckControllerEvent)
        {
            var oaEvents = new List<ulong>();
            // Each known bit is tested on its own. For a word of 0x303, this yields ids 1, 0x100
            // and 0x200, and bit 2 triggers the internal event below.
            if ((nckControllerEvent & VMxOAEvents.VMXOA_EVENT_NCK_IPO) != 0)
            {
                oaEvents.Add(VMxOAEvents.VMXOA_EVENT_NCK_IPO);
            }
            // The communication-ready bit is never put in the returned list. It raises an internal
            // event instead, and a failed send is only traced, so the list is still returned.
            if ((nckControllerEvent & VMxOAEvents.VMXOA_EVENT_NCK_COMMUNICATION_READY) != 0 &&
                !_eventService.SendEvent(VMxEventTypeEnum.VMXEVT_NCKCommunicationReady))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to send internal NCK Communication Ready Event!");
            }
            if ((nckControllerEvent & VMxOAEvents.VMXOA_EVENT_NCK_CHANNEL_NEW_MOTION) != 0)
            {
                oaEvents.Add(VMxOAEvents.VMXOA_EVENT_NCK_CHANNEL_NEW_MOTION);
            }
            if ((nckControllerEvent & VMxOAEvents.VMXOA_EVENT_NCK_CHANNEL_NEW_BLOCK) != 0)
            {
                oaEvents.Add(VMxOAEvents.VMXOA_EVENT_NCK_CHANNEL_NEW_BLOCK);
            }
            return oaEvents;
        }

        private List<ulong> GetPLCOAEventsFromPLCControllerEvent(ulong plcControllerEvent)
        {
            // A new converter is created on every call, and the PLC bit-to-id mapping is left
            // entirely to it.
            var plcBitEventConverter = new VMxOABitEventConverter();

            return plcBitEventConverter.GetEventsListFromBitValue(plcControllerEvent);
        }

    }
}
