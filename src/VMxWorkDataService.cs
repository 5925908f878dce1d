using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;



namespace Siemens.VirtualPlatform.Middleware
{
   /// <summary>
   /// Bridges project load and save to the component service. The start and stop methods only
   /// toggle a flag and start nothing else.
   /// </summary>
   public class VMxWorkDataService : IMWWorkDataService
    {
        private readonly IMWServiceProvider _serviceProvider;

        public VMxWorkDataService(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        #region IVeWorkDataService

        /// <summary>
        /// Loads the work data.
        /// </summary>
        /// <param name="strProjectFilePath">
        /// Full file path to the project file (*.vemx).  !! This is the project path, 
        /// but VMx should also support the loading of data "merged" into different file. 
        /// Even more than one data file can be merged )!!
        /// </param>
        /// <returns>
        /// <c>true</c> if succeeded, <c>false</c> otherwise.
        /// </returns>
        public bool LoadWorkData(string strProjectFilePath)
        {
            // Loading needs the project file to exist already. A missing path returns false
            // without reaching the component service.
            if (!new SUFileHelper(strProjectFilePath, false).Exists())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "File {0} does not exist!", strProjectFilePath);
                return false;
            }
            // The null-conditional check covers both a null provider and a provider whose
            // ComponentService is not available yet.
            if (_serviceProvider?.ComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component service!");
                return false;
            }
            // The component service's result is returned unchanged, so false may also come from a
            // load failure inside it.
            return _serviceProvider.ComponentService.LoadComponents(strProjectFilePath);
        }

        /// <summary>
        /// Saves the work data.
        /// </summary>
        /// <param name="strProjectFilePath">Full file path to the project file (*.vemx). !!If this component 
        /// has an own xml node inside of this file, it has to fetch the path by itself based on the 
        /// strProjectFile. That is also the reason why this design uses the full path and not only the 
        /// name!!</param>
        /// <returns>
        /// <c>true</c> if succeeded, <c>false</c> otherwise.
        /// </returns>
        public bool SaveWorkData(string strProjectFilePath)
        {
            // Saving also requires an existing file. This method never creates a new project file,
            // so the caller must create it first.
            if (!new SUFileHelper(strProjectFilePath, false).Exists())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "File {0} does not exist!", strProjectFilePath);
                return false;
            }
            if (_serviceProvider?.ComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component service!");
                return false;
            }
            // The full project path is passed on so the component service can locate its own data
            // relative to it.
            return _serviceProvider.ComponentService.SaveComponents(strProjectFilePath);
        }
        #endregion


        #region IVMxService

        /// <summary>
        /// Determines whether [the task service] [is running].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [the task service] [is running]; otherwise, <c>false</c>.
        /// </returns>
        private bool _isServiceRunning;
        /// <summary>
        /// Only reports the flag set by StartService and StopService. It does not reflect the state
        /// of the project or component data.
        /// </summary>
        public bool IsServiceRunning()
        {
            return _isServiceRunning;
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <returns>
        /// <c>true</c> if ok; else otherwise.
        /// </returns>
        public bool StartService()
        {
             // Always succeeds. Calling it again leaves the flag unchanged.
             _isServiceRunning = true;
            return true;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <returns>
        /// <c>true</c> if ok; else otherwise.
        /// </returns>
        public bool StopService()
        {
            _isServiceRunning = false;
            return true;
        }
        #endregion

        #region IVMxEventListener
        /// <summary>
        /// Called when [vc event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IVMxEventArgsV1"/> instance containing the event data.</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            //Not used
        }
        #endregion
    }
}
