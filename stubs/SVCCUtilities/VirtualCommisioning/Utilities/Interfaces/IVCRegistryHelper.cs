// Stand-in for the utilities library's IVCRegistryHelper: reads values from the registry.
namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Reads values from the registry.
    /// </summary>
    public interface IVCRegistryHelper
    {
        /// <summary>
        /// Reads a value below HKEY_LOCAL_MACHINE as text.
        /// </summary>
        /// <param name="subKeyPath">Path of the key below HKEY_LOCAL_MACHINE, parts separated by '\'.</param>
        /// <param name="valueName">Name of the value in that key.</param>
        /// <returns>The value as text; a failure when the key or the value is missing.</returns>
        IVCResult<string> ReadLocalMachineSubKeyString(string subKeyPath, string valueName);

        /// <summary>
        /// The names of the keys directly below a key of HKEY_LOCAL_MACHINE.
        /// </summary>
        /// <param name="subKeyPath">Path of the key below HKEY_LOCAL_MACHINE, parts separated by '\'.</param>
        /// <returns>The names; a successful null when the key does not exist; a failure when it
        /// can't be read.</returns>
        IVCResult<string[]> GetSubKeyNames(string subKeyPath);
    }
}
