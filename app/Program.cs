// The start of the middleware process (VMxMiddleware.exe).
using System;
using System.Configuration;
using System.Threading;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Reads the command line into MWStartInfo, builds the service provider, hosts its WCF services and
    /// runs until the shut-down action fires.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Command line: MODE APPNAME [PROJECT], MODE being a name of MWModeEnum.
        /// </summary>
        public static int Main(string[] args)
        {
            MWStartInfo startInfo = ParseStartInfo(args);
            if (!startInfo.IsValid())
            {
                Console.Error.WriteLine("usage: VMxMiddleware.exe MODE APPNAME [PROJECT]; MODE is one of {0}",
                    string.Join(", ", Enum.GetNames(typeof(MWModeEnum))));
                return 1;
            }

            ManualResetEvent shutDown = new ManualResetEvent(false);
            MWAnotherAppHelper anotherAppHelper = new MWAnotherAppHelper(startInfo);
            using (MWServiceProvider serviceProvider = new MWServiceProvider(() => shutDown.Set(), anotherAppHelper, startInfo))
            {
                if (!serviceProvider.StartServices())
                {
                    Console.Error.WriteLine("The middleware services could not be started.");
                    return 1;
                }
                serviceProvider.ComponentProcessService.SaveStartMode();

                using (MWServiceHosting hosting = new MWServiceHosting(serviceProvider, ConfigurationManager.AppSettings["WcfBaseAddress"]))
                {
                    if (!string.IsNullOrWhiteSpace(startInfo.ProjectToOpen))
                    {
                        serviceProvider.StateOperationManager.RequestOperation(VMxStateOperationEnum.Open, startInfo.ProjectToOpen);
                    }
                    Console.WriteLine("VMxMiddleware running");
                    shutDown.WaitOne();
                    serviceProvider.StopServices();
                }
            }
            anotherAppHelper.Dispose();
            return 0;
        }

        /// <summary>
        /// MODE APPNAME [PROJECT]; an unknown mode stays Unknown, which IsValid refuses.
        /// </summary>
        public static MWStartInfo ParseStartInfo(string[] args)
        {
            MWModeEnum mode;
            if (args.Length < 1 || !Enum.TryParse(args[0], true, out mode))
            {
                mode = MWModeEnum.Unknown;
            }
            return new MWStartInfo(mode, args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
        }
    }
}
