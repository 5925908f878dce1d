namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Description of one simulation component as read from the backend configuration.
    /// </summary>
    public interface IMWComponentInfo
    {
        /// <summary>
        /// Name of the component.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Unique controller id of the component (assigned when the components are loaded).
        /// </summary>
        uint Id { get; set; }

        /// <summary>
        /// Position in the load order; components are started in ascending order.
        /// </summary>
        int LoadOrder { get; }

        /// <summary>
        /// Timeout handed to the component with the SetTimeout perform command.
        /// </summary>
        uint Timeout { get; }

        /// <summary>
        /// Whether the scheduler may execute the component.
        /// </summary>
        bool IsScheduleEnabled { get; }

        /// <summary>
        /// Whether the component takes part in scheduling (set from the scheduling settings).
        /// </summary>
        bool IsScheduled { get; set; }
    }
}
