namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Runs the XML procedures of the joined backend.
    /// </summary>
    public interface IMWProcedureService
    {
        /// <summary>
        /// Runs the procedure of the given name.
        /// </summary>
        bool ExecuteProcedure(string procedure);
    }
}
