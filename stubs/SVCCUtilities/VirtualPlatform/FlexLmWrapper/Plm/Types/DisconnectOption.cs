// Stand-in for the outside licence library (FlexLM wrapper): how to disconnect.
namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types
{
    /// <summary>
    /// What happens to checked-out licences when disconnecting.
    /// </summary>
    public enum DisconnectOption
    {
        /// <summary>All licences still held are checked in.</summary>
        CheckInLicenses
    }
}
