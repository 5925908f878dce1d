using System.Collections.Generic;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

// SAF - BTrace
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// This is an ordered set of callback event ids with no duplicates. Only the ids accepted by
    /// IsValidEvent can be added through Insert.
    /// </summary>
    public class VMxOAEventCollection : IMWOAEventCollection
    {
        List<ulong> _eventList;

        public VMxOAEventCollection()
        {
            _eventList = new List<ulong>();
        }

        public VMxOAEventCollection(List<ulong> eventList)
        {
            // The list is copied and not filtered. Invalid ids or duplicates in the input stay in,
            // which is why HasEventsAndAllAreValid exists.
            _eventList = new List<ulong>(eventList);
        }

        /// <summary>
        /// Inserts the specified event
        /// </summary>
        /// <param name="newEvent">The event to add.</param>
        public void Insert(ulong newEvent)
        {
            // Duplicates and unknown ids are dropped without notice. The caller gets no signal
            // that nothing was added.
            if (!_eventList.Contains(newEvent) && IsValidEvent(newEvent))
            {
                _eventList.Add(newEvent);

                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Event {0} has been added.", newEvent.ToString());
            }
        }

        /// <summary>
        /// Inserts the specified collection
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <returns>true, if the collection has been inserted</returns>
        public bool Insert(IMWOAEventCollection collection)
        {
            if (collection == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error inserting. collection is null!");
                return false;
            }

            // GetList returns a copy, so inserting a collection into itself does not change the
            // list while it is being read.
            return Insert(collection.GetList());
        }

        /// <summary>
        /// Inserts the specified list.
        /// </summary>
        /// <param name="eventList">The list.</param>
        /// <returns>true, if the list has been inserted</returns>
        public bool Insert(List<ulong> eventList)
        {
            // An empty list counts as a failure. A list whose ids were all dropped still returns
            // true.
            if (eventList == null || eventList.Count == 0)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error inserting. list is null or empty!");
                return false;
            }

            foreach (ulong eevent in eventList)
            {
                this.Insert(eevent);
            }

            return true;
        }

        /// <summary>
        /// Removes the event from the collection
        /// </summary>
        /// <param name="eventToRemove">The event to remove.</param>
        public void Remove(ulong eventToRemove)
        {
            // Removing an id that is not present does nothing. The trace line is written anyway.
            _eventList.Remove(eventToRemove);

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Event {0} has been removed.", eventToRemove.ToString());
        }

        /// <summary>
        /// Removes the collection from this collection
        /// </summary>
        /// <param name="eventsToRemove">The events to remove.</param>
        public void Remove(List<ulong> eventsToRemove)
        {
            // The trace text says inserting but comes from Remove.
            if (eventsToRemove == null || eventsToRemove.Count == 0)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error inserting. list is null or empty!");
                return;
            }

            foreach (ulong eevent in eventsToRemove)
            {
                this.Remove(eevent);
            }
        }
        
        /// <summary>
        /// Removes the collection of events from this collection
        /// </summary>
        /// <param name="collection">The collection.</param>
        public void Remove(VMxOAEventCollection collection)
        {
            if (collection == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error inserting. collection is null!");
                return;
            }

            // Iterating over a copy means a collection can remove itself without breaking
            // enumeration.
            this.Remove(collection.GetList());
        }

        /// <summary>
        /// Gets an enumerator listing all events
        /// </summary>
        /// <returns>Returns an enumerator to cycle through all events.</returns>
        public IEnumerable<ulong> GetEnumerator()
        {
            // The live list is returned, not a copy. Changing the collection while a caller
            // enumerates it throws.
            return _eventList;
        }

        /// <summary>
        /// Checks a specfic event if it exists in the collection.
        /// </summary>
        /// <param name="eventToCheck">The event to check.</param>
        /// <returns>Returns true if the specified event belongs to the collection.</returns>
        public bool Contains(ulong eventToCheck)
        {
            return _eventList.Contains(eventToCheck);
        }

        /// <summary>
        /// Checks whether any of the events delivered in the collection parameter belongs to this collection.
        /// </summary>
        /// <param name="collection">The collection to check whether it has any event matching an event in this collection</param>
        /// <returns>true if any event of the specified collection matches an event in this collection, false otherwise</returns>
        public bool ContainsAnyOf(VMxOAEventCollection collection)
        {
            if (collection == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error inserting. collection is null!");
                return false;
            }

            return ContainsAnyOf(collection.GetList());
        }

        /// <summary>
        /// Checks whether the some event in the specified lisst belongs to this collection
        /// </summary>
        /// <param name="eventsToCheck">Events to check whether they belong to this collection.</param>
        /// <returns>Returns true if one event in the list belongs to this collection</returns>
        public bool ContainsAnyOf(List<ulong> eventsToCheck)
        {
            // An empty list gives false here without a trace line. Only null is traced.
            if (eventsToCheck == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error inserting. list is null!");
                return false;
            }

            foreach (ulong eevent in eventsToCheck)
            {
                if (this.Contains(eevent))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the collection has any element and all events in the collection are valid
        /// </summary>
        /// <returns>Returns true if the collection has any valid element and contains only valid events</returns>
        public bool HasEventsAndAllAreValid()
        {
            // An empty collection is reported as invalid, so callers can reject an empty
            // registration.
            if (IsEmpty())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "List is empty!");
                return false;
            }

            foreach (ulong eevent in _eventList)
            {
                if (!IsValidEvent(eevent))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid event {0}!", eevent);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks whether the collection has any element.
        /// </summary>
        /// <returns>Returns true if the collection is empty. false otherwise.</returns>
        public bool IsEmpty()
        {
            return ( _eventList.Count == 0 );
        }

        /// <summary>
        /// Removes all events from this collection.
        /// </summary>
        public void RemoveAll()
        {
            _eventList.Clear();
        }

        #region Private Helpers
        /// <summary>
        /// Check if callback event belongs to a valid event
        /// </summary>
        /// <param name="uEvent">event number where to check for callback</param>
        /// <returns>true if valid, false if invalid</returns>
        private bool IsValidEvent(ulong uEvent)
        {
            // These are the only accepted ids. Each one is a single power of two, so no combined
            // bit mask passes.
            return (uEvent == VMxOAEvents.VMXOA_EVENT_NCK_IPO ||
                    uEvent == VMxOAEvents.VMXOA_EVENT_NCK_CHANNEL_NEW_MOTION ||
                    uEvent == VMxOAEvents.VMXOA_EVENT_NCK_CHANNEL_NEW_BLOCK ||
                    uEvent == VMxOAEvents.VMXOA_EVENT_PLC_OB1 ||
                    uEvent == VMxOAEvents.VMXOA_EVENT_PLC_HWCONFIG_CHANGED ||
                    uEvent == VMxOAEvents.VMXOA_EVENT_PLC_STATUS);
        }

        public List<ulong> GetList()
        {
            // A copy is returned, so callers cannot change the internal list through it.
            return new List<ulong>(_eventList);
        }

        #endregion

    }
}
