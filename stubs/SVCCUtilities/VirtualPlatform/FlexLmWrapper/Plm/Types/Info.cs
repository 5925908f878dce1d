// Stand-in for the outside licence library (FlexLM wrapper): which information to ask for.
namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types
{
    /// <summary>
    /// The kinds of information that can be asked of the licence library.
    /// </summary>
    public enum Info
    {
        /// <summary>The licence files (or servers) in use.</summary>
        LicenseFileInfo
    }
}
