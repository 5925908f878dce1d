// Stand-in for the outside licence library (FlexLM wrapper): calls about licence modules.
namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api.Interfaces
{
    /// <summary>
    /// Calls about licence modules (features). Every call returns 0 on success, otherwise an error
    /// code that IBasicInvoker.ConvertErrorCodeToString explains.
    /// </summary>
    public interface IModulesInvoker
    {
        /// <summary>Asks whether the module is present on the server.</summary>
        int AskPresence(string moduleName);

        /// <summary>Checks the module out.</summary>
        int EnterModule(string moduleName);

        /// <summary>Checks the module in.</summary>
        int LeaveModule(string moduleName);

        /// <summary>Sets isActive to 1 if this client holds the module, else 0.</summary>
        int AskActiveModule(string moduleName, ref int isActive);

        /// <summary>Lists the modules available without authentication.</summary>
        int AskUnauthenticatedModuleList(out string[] modules);

        /// <summary>Sets count to the number of licences of the module.</summary>
        int AskModuleCount(string moduleName, ref int count);

        /// <summary>Sets days to the days until the module expires.</summary>
        int GetModuleExpiration(string moduleName, ref long days);
    }
}
