// Stand-in for the outside licence library (FlexLM wrapper): one licence file or server in use.
namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types
{
    /// <summary>
    /// One licence file or server in use. The stand-in has none, so it never makes one; the
    /// middleware only receives (empty) arrays of it.
    /// </summary>
    public class LicenseFileInfo
    {
    }
}
