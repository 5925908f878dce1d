using System;
using System.Collections.Generic;
using Siemens.SAF.Utilities;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Interface class for all interactions between registry and VMxComponent
    /// </summary>
    public class VMxComponentLoader
    {
        #region private members

        /// <summary>
        /// Each counter records how many components, in ascending load order, completed the
        /// matching step; the descending walk uses it to undo only those.
        /// </summary>
        private int _nCurrentStartedComponent;

        private int _nCurrentBootedComponent;

        private int _nCurrentRegisteredComponent;

        private int _nCurrentConfiguredComponent;
        private int _nCurrentLoadedComponent;
        private int _nCurrentSavedComponent;
        private int _nCurrentDisownedComponent;
        /// <summary>
        /// Set by JoinAll; no method here walks it back down.
        /// </summary>
        private int _nCurrentJoinedComponent;
        /// <summary>
        /// The VMx component container
        /// </summary>
        private IMWComponentContainer _vmxComponentContainer;

        #endregion
        
        #region public functions

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxComponentLoader" /> class.
        /// </summary>
        /// <param name="vmxComponentContainer">The VMx component container.</param>
        public VMxComponentLoader(IMWComponentContainer vmxComponentContainer)
        {
            // A null container is allowed; every bulk call then reports "no components" and
            // returns true.
            _vmxComponentContainer = vmxComponentContainer;
            _nCurrentRegisteredComponent = 0;
            _nCurrentConfiguredComponent = 0;
            _nCurrentStartedComponent = 0;
            _nCurrentBootedComponent = 0;
            _nCurrentSavedComponent = 0;
            _nCurrentDisownedComponent = 0;
            _nCurrentJoinedComponent = 0;
        }

        /// <summary>
        /// Calls the Administration.Load for all components
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool JoinAll()
        {
            // A failing Load stops the walk; components after it are not joined and earlier ones
            // stay joined.
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.Administration.Load();
            }, ref _nCurrentJoinedComponent);
        }

        /// <summary>
        /// Calls the Administration.Unload for all components
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool DisownAll()
        {
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.Administration.Unload();
            }, ref _nCurrentDisownedComponent);
        }

        /// <summary>
        /// Starts the all components.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool StartAll()
        {
            // On the first failed start, StopAll stops only those already started (this counter),
            // in reverse order, before false is returned.
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                if (!componentIterator.Current.StartComponent())
                {
                    // The counter is still the count of components started before the failing one,
                    // so the failing one itself is not stopped.
                    this.StopAll();
                    return false;
                }

                return true;
            }, ref _nCurrentStartedComponent);
        }

        /// <summary>
        /// Boots the all components.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool BootAll()
        {
            // Same rollback as StartAll: a failed boot shuts down only the components already
            // booted, in reverse order.
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                if (!componentIterator.Current.BootComponent())
                {
                    this.ShutdownAll();
                    return false;
                }

                return true;
            }, ref _nCurrentBootedComponent);
        }

        /// <summary>
        /// Stops the all components.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool StopAll()
        {
            // Descending, so components started last are stopped first; it shares the counter with
            // StartAll so only started ones are stopped.
            return ForAllComponentsInDescendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.StopComponent();
            }, ref _nCurrentStartedComponent);
        }

        /// <summary>
        /// Loads the config of the backend item to all components
        /// </summary>
        /// <param name="compoundFilePath">Path to the config file</param>
        /// <returns><c>true</c> on success</returns>
        public bool LoadAll(string compoundFilePath)
        {
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.LoadCommand(compoundFilePath);
            }, ref _nCurrentLoadedComponent);
        }

        /// <summary>
        /// Saves the config of the backend item in all components
        /// </summary>
        /// <param name="compoundFilePath">Path to the config file</param>
        /// <returns><c>true</c> on success</returns>
        public bool SaveAll(string compoundFilePath)
        {
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.SaveCommand(compoundFilePath);
            }, ref _nCurrentSavedComponent);
        }

        /// <summary>
        /// Shutdowns the all components.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool ShutdownAll()
        {
            // Shares the counter with BootAll, so only booted components are shut down, last
            // booted first.
            return ForAllComponentsInDescendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.ShutdownComponent();
            }, ref _nCurrentBootedComponent);
        }

        /// <summary>
        /// Teardowns all.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool TeardownAll()
        {
            // AssignUniqueIdForAll and ConfigureTimeoutsForAll also set this counter, so teardown
            // covers as many components as the most recent of those finished.
            return ForAllComponentsInDescendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.TeardownComponent();
            }, ref _nCurrentConfiguredComponent);
        }

        /// <summary>
        /// Registers the callback for all.
        /// </summary>
        /// <param name="componentEventSender">The component event sender.</param>
        /// <returns><c>true</c> on success</returns>
        public bool RegisterCallbackForAll(IMWComponentEventSender componentEventSender)
        {
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.RegisterCallback(componentEventSender);
            }, ref _nCurrentRegisteredComponent);
        }

        /// <summary>
        /// Configures the timeouts for all.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool ConfigureTimeoutsForAll()
        {
            // The timeout is formatted with the invariant culture so the command text is the same
            // under every system locale.
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                MWXmlPerformCommandBuilder cmdBuilder = new MWXmlPerformCommandBuilder();
                cmdBuilder.AddPerformCommand(
                    "SetTimeout", componentIterator.Current.Info.Timeout.ToString(System.Globalization.CultureInfo.InvariantCulture));
                return componentIterator.Current.PerformCommand(cmdBuilder.GetXmlPerfomCommand());
            }, ref _nCurrentConfiguredComponent);
        }

        /// <summary>
        /// Sets the unique id for all.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        public bool AssignUniqueIdForAll()
        {
            return ForAllComponentsInAscendingLoadOrder(delegate (IEnumerator<IMWComponent> componentIterator)
            {
                return componentIterator.Current.SetupComponent(componentIterator.Current.Info.Id);
            }, ref _nCurrentConfiguredComponent);
        }
        #endregion

        #region private functions

        /// <summary>
        /// Call a Function for Each Component in Ascending Load Order.
        /// </summary>
        /// <param name="actionDelegate">Action to invoke at each component.</param>
        /// <returns><c>true</c> on success</returns>
        private bool ForAllComponentsInAscendingLoadOrder(Func<IEnumerator<IMWComponent>, bool> actionDelegate, ref int nCurrentComponent)
        {
            if (!HasComponents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "No components available, skipped");
                return true;
            }

            // The counter restarts at 0 on every ascending walk; on failure it stays at the number
            // of components that succeeded, e.g. 2 when the third fails.
            IEnumerator<IMWComponent> componentIterator = _vmxComponentContainer.GetAscendingLoadOrderIterator();
            nCurrentComponent = 0;
            while (componentIterator.MoveNext())
            {
                if (!actionDelegate.Invoke(componentIterator))
                {
                    return false;
                }
                nCurrentComponent++;
            }
            return true;
        }

        /// <summary>
        /// Call a Function for Each Component in Descending Load Order.
        /// </summary>
        /// <param name="actionDelegate">Action to invoke at each component.</param>
        /// <returns><c>true</c> on success</returns>
        private bool ForAllComponentsInDescendingLoadOrder(Func<IEnumerator<IMWComponent>, bool> actionDelegate, ref int nCurrentComponent)
        {
            if (!HasComponents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "No components available, nothing to do");
                return true;
            }

            IEnumerator<IMWComponent> componentIterator =
                _vmxComponentContainer.GetDescendingLoadOrderIterator();
            // Skips the n - nCurrentComponent components that never finished, e.g. with n = 5 and
            // 3 done it skips 2 and handles the last 3 in reverse.
            int n = _vmxComponentContainer.Count;
            // When the counter is n or more nothing is skipped and all components are handled.
            if (nCurrentComponent < n)
            {
                for (int i = 0; i < n - nCurrentComponent; i++)
                {
                    componentIterator.MoveNext();
                }
            }
            bool bRes = true;
            while (componentIterator.MoveNext())
            {
                if (!actionDelegate.Invoke(componentIterator))
                {
                    bRes = false;
                }

                // Decremented per visited component whether the action worked or not, so after a
                // full walk the counter is back at 0.
                nCurrentComponent--;
            }

            return bRes;
        }

        /// <summary>
        /// Determines whether [is any component available].
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        private bool HasComponents()
        {
            // Logged as an error, yet callers treat a null container as empty and succeed.
            if (_vmxComponentContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
                return false;
            }

            return _vmxComponentContainer.Count > 0;
        }
        #endregion
    }
}
