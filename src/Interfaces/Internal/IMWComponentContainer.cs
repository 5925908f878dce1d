using System;
using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The components of the joined backend.
    /// </summary>
    public interface IMWComponentContainer
    {
        /// <summary>
        /// Number of components.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Enumerates a snapshot of the components in ascending load order; null on failure.
        /// </summary>
        IEnumerator<IMWComponent> GetAscendingLoadOrderIterator();

        /// <summary>
        /// Enumerates a snapshot of the components in descending load order; null on failure.
        /// </summary>
        IEnumerator<IMWComponent> GetDescendingLoadOrderIterator();

        /// <summary>
        /// The component with the given name; null if there is none or more than one.
        /// </summary>
        /// <param name="componentName">Name of the component.</param>
        IMWComponent GetComponentByName(string componentName);

        /// <summary>
        /// The component with the given id; null if there is none or more than one.
        /// </summary>
        /// <param name="componentId">Id of the component.</param>
        IMWComponent GetComponentById(UInt32 componentId);

        /// <summary>
        /// Whether exactly one component has the given name.
        /// </summary>
        /// <param name="componentName">Name of the component.</param>
        bool IsKnownComponent(string componentName);
    }
}
