namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// One monitoring sample. On the wire it is an MWSampleDataEntry (data contract
    /// "IVMxSampleDataEntry").
    /// </summary>
    public interface IVMxSampleDataEntryV1
    {
        /// <summary>
        /// Id of the sampled item (for example a component id).
        /// </summary>
        uint UniqueID { get; }

        /// <summary>
        /// Kind of sample.
        /// </summary>
        VMxSampleTypeEnum SampleType { get; }

        /// <summary>
        /// Latest sampled value.
        /// </summary>
        object Value { get; set; }
    }
}
