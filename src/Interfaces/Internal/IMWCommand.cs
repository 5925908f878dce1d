namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One undoable step of a command sequence (VMxCommandProcessor), e.g. the steps of creating a
    /// project.
    /// </summary>
    public interface IMWCommand
    {
        /// <summary>
        /// Runs the step.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Execute();

        /// <summary>
        /// Undoes what <see cref="Execute"/> did, when a later step failed.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool ExecuteRetrogressive();
    }
}
