namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One scheduled component with its priority and period (in scheduler cycles).
    /// </summary>
    public interface IMWSchedulingElement
    {
        /// <summary>
        /// Priority; lower values run first within a cycle.
        /// </summary>
        ushort Priority { get; }

        /// <summary>
        /// The component is executed every Period cycles.
        /// </summary>
        uint Period { get; }

        /// <summary>
        /// The scheduled component.
        /// </summary>
        IMWComponent Component { get; }

        /// <summary>
        /// Counts one cycle and executes the component when its period has elapsed.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Schedule();
    }
}
