/*
 * Keeps a running cycle count and reports each new value to a sample-data handler. With component
 * info the value is sent as a component count with its id; without it, the value is sent as a
 * middleware count.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	///<summary>
	/// A notifyable counter
	///</summary>
	public class VMxNotifyableCounter
	{
		/// constructor: version for component samples
		public VMxNotifyableCounter(IMWComponentInfo componentInfo, IMWSampleDataChanged sampleDataChangeHandler)
		{
			_componentInfo = componentInfo;
			_sampleDataChangeHandler = sampleDataChangeHandler;
			_counterValue = 0;
		}

		/// constructor: version for middleware samples
		public VMxNotifyableCounter(IMWSampleDataChanged sampleDataChangeHandler)
		{
			// Leaving component info null is what routes notifications to MWCycleCount.
			_sampleDataChangeHandler = sampleDataChangeHandler;
			_counterValue = 0;
		}

		/// counter value property
		public long Count
		{
			get { return _counterValue; }
			// All writes go through this setter, so each Reset and each Increment sends exactly
			// one notification.
			private set
			{
				_counterValue = value;
				NotifyCountChange();
			}
		}

		/// reset the counter to zero
		public void Reset()
		{
			Count = 0;
		}

		/// increase counter
		public void Increment()
		{
			Count += 1;
		}

		/// notify handler
		private void NotifyCountChange()
		{
			// Only the presence of component info chooses the branch; a null handler silences
			// both.
			if (_componentInfo != null)
			{
				if (_sampleDataChangeHandler != null)
					_sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.ComponentCycleCount, _componentInfo.Id, _counterValue);
			}
			else
			{
				if (_sampleDataChangeHandler != null)
					 _sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.MWCycleCount, _counterValue);
			}
		}

		// data members
		private long _counterValue;
		private readonly IMWComponentInfo _componentInfo;
		private readonly IMWSampleDataChanged _sampleDataChangeHandler;
	}
}
