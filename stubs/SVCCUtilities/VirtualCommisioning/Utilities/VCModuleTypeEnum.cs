// Stand-in for the utilities library's VCModuleTypeEnum: the kinds of loadable module.
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// The kind of a loadable module file.
    /// </summary>
    public enum VCModuleTypeEnum
    {
        /// <summary>No module (yet).</summary>
        None = 0,

        /// <summary>A file that is neither a .NET assembly nor a native library.</summary>
        Unknown = 1,

        /// <summary>A native library (ELF shared object or Windows PE without .NET metadata).</summary>
        Native = 2,

        /// <summary>A .NET assembly.</summary>
        Managed = 3
    }
}
