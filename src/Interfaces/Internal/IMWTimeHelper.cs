namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Reference point in time that the real-time scheduling waits for.
    /// </summary>
    public interface IMWTimeHelper
    {
        /// <summary>
        /// Sets the reference to now.
        /// </summary>
        void SetToNow();

        /// <summary>
        /// Milliseconds from now to the reference; negative once it has passed.
        /// </summary>
        int GetTimeDifferenceToNowInMilliseconds();

        /// <summary>
        /// Moves the reference on by the given milliseconds.
        /// </summary>
        void AddMillisecondsToExpectedDateTime(int millisecondsToAdd);
    }
}
