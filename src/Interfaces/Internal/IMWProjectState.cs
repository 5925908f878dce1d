namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Dirty flag of the open project.
    /// </summary>
    public interface IMWProjectState
    {
        /// <summary>
        /// True if the project has unsaved changes.
        /// </summary>
        bool IsDirty();

        /// <summary>
        /// Marks the project as saved.
        /// </summary>
        void MarkAsClean();

        /// <summary>
        /// Marks the project as changed.
        /// </summary>
        void MarkAsDirty();
    }
}
