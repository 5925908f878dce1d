namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Receiver of changed monitoring values (counters, times, state).
    /// </summary>
    public interface IMWSampleDataChanged
    {
        /// <summary>
        /// A middleware wide sample changed.
        /// </summary>
        void SampleDataChanged(VMxSampleTypeEnum sampleTypeEnum, object value);

        /// <summary>
        /// A sample of the component with the given id changed.
        /// </summary>
        void SampleDataChanged(VMxSampleTypeEnum sampleTypeEnum, uint id, object value);
    }
}
