namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Result of a search for an access path in the data dictionary.
    /// </summary>
    public interface IMWOADictionaryMatch
    {
        /// <summary>
        /// The record that matched.
        /// </summary>
        IMWOADictionaryRecord Record { get; }

        /// <summary>
        /// Whether the record matched as a pattern (the searched entry must still be registered at
        /// the owning component) rather than by exact name.
        /// </summary>
        bool RegularExpressionMatch { get; }
    }
}
