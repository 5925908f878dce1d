using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the error service: errors collected per error type.
    /// </summary>
    public interface IMWErrorService
    {
        /// <summary>
        /// Store of the data that goes with an error (looked up by ticket).
        /// </summary>
        IMWInsertErrorData ErrorDataCollection { get; }

        /// <summary>
        /// True if errors of the given type are stored.
        /// </summary>
        bool HasErrors(MWErrorType requestedErrorType);

        /// <summary>
        /// True if errors of the given type were stored; they are removed.
        /// </summary>
        bool HasErrorsAndClear(MWErrorType requestedErrorType);

        /// <summary>
        /// Iterator over the errors of the given type; null if there are none.
        /// </summary>
        IEnumerator<object> GetErrorIterator(MWErrorType requestedErrorType);

        /// <summary>
        /// Removes all errors of the given type.
        /// </summary>
        bool ClearErrors(MWErrorType errorType);
    }
}
