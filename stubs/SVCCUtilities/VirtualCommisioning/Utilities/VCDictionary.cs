// Stand-in for the utilities library's VCDictionary: the BCL dictionary under the library's name.
using System.Collections.Generic;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A key/value dictionary; everything callers use comes from <see cref="Dictionary{TKey, TValue}"/>.
    /// </summary>
    /// <typeparam name="TKey">Type of the keys.</typeparam>
    /// <typeparam name="TValue">Type of the values.</typeparam>
    public class VCDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
