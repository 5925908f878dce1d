namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Access to the other application (front end) whose life the middleware follows.
    /// </summary>
    public interface IMWAnotherAppHelper
    {
        /// <summary>
        /// Name of the other application.
        /// </summary>
        string AppName { get; }

        /// <summary>
        /// Process id of the other application; 0 if it is not running.
        /// </summary>
        int GetAnotherAppPID();

        /// <summary>
        /// Waits until the other application has closed.
        /// </summary>
        /// <returns>false if the maximum wait time ran out first</returns>
        bool WaitForClose();

        /// <summary>
        /// Terminates the other application.
        /// </summary>
        void Terminate();
    }
}
