using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware.OA
{
    /// <summary>
    /// Result of VMxOADataDictionaryAccessService.SearchAccessPath: the record found and whether
    /// it is a pattern record that matched (then the owner must register the concrete entry).
    /// </summary>
    public class VMxOADictionaryMatch : IMWOADictionaryMatch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOADictionaryMatch"/> class.
        /// </summary>
        public VMxOADictionaryMatch(IMWOADictionaryRecord record, bool regularExpressionMatch)
        {
            Record = record;
            RegularExpressionMatch = regularExpressionMatch;
        }

        /// <summary>
        /// The record found.
        /// </summary>
        public IMWOADictionaryRecord Record { get; private set; }

        /// <summary>
        /// True when a pattern record matched, false for an exact match.
        /// </summary>
        public bool RegularExpressionMatch { get; private set; }
    }
}
