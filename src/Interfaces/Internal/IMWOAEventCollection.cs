using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// A set of OA event ids (VMxOAEvents), e.g. the events the OA clients registered for.
    /// </summary>
    public interface IMWOAEventCollection
    {
        /// <summary>
        /// Adds the events of another collection.
        /// </summary>
        /// <param name="collection">The events to add.</param>
        /// <returns><c>true</c> on success</returns>
        bool Insert(IMWOAEventCollection collection);

        /// <summary>
        /// Removes all events.
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// Whether the collection holds events and all of them are known OA events.
        /// </summary>
        bool HasEventsAndAllAreValid();

        /// <summary>
        /// A copy of the events.
        /// </summary>
        List<ulong> GetList();
    }
}
