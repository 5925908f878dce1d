// Stand-in for the outside licence library (FlexLM wrapper): licence modules that are never granted.
using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api.Interfaces;

namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api
{
    /// <summary>
    /// Module calls of the licence-server stand-in: no module is present or can be checked out.
    /// AskPresence, EnterModule, AskModuleCount and GetModuleExpiration fail with
    /// BasicInvoker.NoLicenseServer, LeaveModule fails because nothing is held, AskActiveModule
    /// answers "inactive" and the module list is empty. Error codes are explained by
    /// <see cref="BasicInvoker.ConvertErrorCodeToString"/>.
    /// </summary>
    public class ModulesInvoker : IModulesInvoker
    {
        private readonly object _lockObject;

        /// <summary>
        /// Makes the invoker; calls are serialised on the given lock object.
        /// </summary>
        public ModulesInvoker(object lockObject)
        {
            _lockObject = lockObject ?? new object();
        }

        /// <summary>Always fails: no module is present without a licence server.</summary>
        public int AskPresence(string moduleName)
        {
            return Refuse(moduleName, BasicInvoker.NoLicenseServer);
        }

        /// <summary>Always fails: no module can be checked out.</summary>
        public int EnterModule(string moduleName)
        {
            return Refuse(moduleName, BasicInvoker.NoLicenseServer);
        }

        /// <summary>Always fails: no module is ever held.</summary>
        public int LeaveModule(string moduleName)
        {
            return Refuse(moduleName, BasicInvoker.ModuleNotHeld);
        }

        /// <summary>Answers "inactive" (0) for every module; fails only for a blank name.</summary>
        public int AskActiveModule(string moduleName, ref int isActive)
        {
            lock (_lockObject)
            {
                isActive = 0;
                return string.IsNullOrWhiteSpace(moduleName) ? BasicInvoker.InvalidArgument : 0;
            }
        }

        /// <summary>Gives an empty list: no module is available.</summary>
        public int AskUnauthenticatedModuleList(out string[] modules)
        {
            lock (_lockObject)
            {
                modules = new string[0];
                return 0;
            }
        }

        /// <summary>Sets count to 0 and fails: there is no server to count licences.</summary>
        public int AskModuleCount(string moduleName, ref int count)
        {
            count = 0;
            return Refuse(moduleName, BasicInvoker.NoLicenseServer);
        }

        /// <summary>Sets days to 0 and fails: there is no server to ask.</summary>
        public int GetModuleExpiration(string moduleName, ref long days)
        {
            days = 0;
            return Refuse(moduleName, BasicInvoker.NoLicenseServer);
        }

        private int Refuse(string moduleName, int errorCode)
        {
            lock (_lockObject)
            {
                return string.IsNullOrWhiteSpace(moduleName) ? BasicInvoker.InvalidArgument : errorCode;
            }
        }
    }
}
