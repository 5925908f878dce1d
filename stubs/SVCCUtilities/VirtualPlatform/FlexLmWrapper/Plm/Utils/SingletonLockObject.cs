// Stand-in for the outside licence library (FlexLM wrapper): the lock that serialises library calls.
namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Utils
{
    /// <summary>
    /// The one lock object that the invokers share, so calls into the licence library never overlap.
    /// </summary>
    public static class SingletonLockObject
    {
        /// <summary>The shared lock object.</summary>
        public static object LockObject { get; } = new object();
    }
}
