// Stand-in for the utilities library's VCCollection: the BCL collection under the library's name.
using System.Collections.ObjectModel;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A list of items; everything callers use comes from <see cref="Collection{T}"/>.
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    public class VCCollection<T> : Collection<T>
    {
    }
}
