namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Carries out a procedure step by step.
    /// </summary>
    public interface IMWProcedureProcessor
    {
        /// <summary>
        /// Runs the procedure of the given name.
        /// </summary>
        bool ExecuteProcedure(string procedureName);
    }
}
