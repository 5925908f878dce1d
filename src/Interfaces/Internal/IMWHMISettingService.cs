namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// HMI settings of the middleware. No caller asks it for anything, so it declares no members.
    /// </summary>
    public interface IMWHMISettingService
    {
    }
}
