// Stand-in for the outside licence library (FlexLM wrapper): which product setting to set.
namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types
{
    /// <summary>
    /// The product settings a client passes before it connects to the licence server.
    /// </summary>
    public enum ProductInfo
    {
        /// <summary>The product name, e.g. cmvm or rmvm.</summary>
        Product,

        /// <summary>The product version.</summary>
        Version,

        /// <summary>The licence server (path or port@host).</summary>
        PLMServer
    }
}
