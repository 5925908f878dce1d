/*
 * Tracks a project's state, which starts at New and is moved to Clean or Dirty by MarkAsClean and
 * MarkAsDirty. Every change goes through the private setter, which traces the old and new value
 * and then asks the project service callback, when there is one, to refresh its can-execute
 * handlers.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWProjectState : IMWProjectState
    {
        private MWProjectStatesEnum _state;

        private readonly IMWProjectServiceCallbackProvider _projectServiceCallbackProvider;

        public MWProjectState(IMWProjectServiceCallbackProvider projectServiceCallbackProvider)
        {
            _projectServiceCallbackProvider = projectServiceCallbackProvider;
            // Set through the property, so the trace and notification already happen during
            // construction.
            State = MWProjectStatesEnum.New;
        }

        public MWProjectStatesEnum State
        {
            get
            {
                return _state;
            }
            private set
            {
                // Runs on every assignment, even an unchanged one such as two MarkAsDirty calls in
                // a row.
                var oldValue = _state;
                _state = value;
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "ProjectState changed: {0} -> {1}", oldValue.ToString(), _state.ToString());
                Update();
            }
        }

        public bool IsDirty()
        {
            // New and Clean both count as not dirty.
            return State == MWProjectStatesEnum.Dirty;
        }

        public void MarkAsClean()
        {
            State = MWProjectStatesEnum.Clean;
        }

        public void MarkAsDirty()
        {
            State = MWProjectStatesEnum.Dirty;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                "ProjectState: State={0}", 
                State.ToString());
        }

        private void Update()
        {
            if (_projectServiceCallbackProvider != null && 
                _projectServiceCallbackProvider.ProjectServiceCallback != null)
            {
                _projectServiceCallbackProvider.ProjectServiceCallback.UpdateCanExecuteEventHandler();
            }
        }
    }
}
