namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Version as shown to the user ("4.7 SP2" or "04.07.02.01.005").
    /// </summary>
    public interface IMWDisplayVersion
    {
        /// <summary>
        /// Takes over all parts of the given version.
        /// </summary>
        bool SetVersion(IVMxVersionV1 version);

        /// <summary>
        /// The version in its display form.
        /// </summary>
        string ToVersionString { get; }
    }
}
