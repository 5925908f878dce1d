/*
 * Orders two versions by comparing Major, Minor, ServicePack, Hotfix and Build in that order and
 * returning the first nonzero result.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    public static class VMxVersionCompareExtension
    {
        /// <summary>
        /// Only the sign is meaningful, because each value comes from the field's own CompareTo.
        /// For example, 2.1.0.0.5 against 2.0.9.9.9 stops at Minor with a positive result. A null
        /// thisVersion or otherVersion throws on the first property access.
        /// </summary>
        static public int CompareTo(this IVMxVersionV1 thisVersion, IVMxVersionV1 otherVersion)
        {
            int res = thisVersion.Major.CompareTo(otherVersion.Major);
            if (res != 0)
            {
                return res;
            }
            res = thisVersion.Minor.CompareTo(otherVersion.Minor);
            if (res != 0)
            {
                return res;
            }
            res = thisVersion.ServicePack.CompareTo(otherVersion.ServicePack);
            if (res != 0)
            {
                return res;
            }
            res = thisVersion.Hotfix.CompareTo(otherVersion.Hotfix);
            if (res != 0)
            {
                return res;
            }
            res = thisVersion.Build.CompareTo(otherVersion.Build);
            return res;
        }
    }
}
