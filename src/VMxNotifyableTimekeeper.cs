/*
 * Measures a component's execute, boot and shutdown times with stopwatches and keeps the min, max
 * and a running average of execute times. Each Start method creates a fresh Stopwatch and the
 * matching Stop reads its elapsed time, so calls are paired. A Stop with no earlier Start does
 * nothing. New values go to the sample-data handler as ticks tagged with the component id.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Diagnostics;


///<summary>
/// This is a notifyable timekeeper for the application. 
///</summary>
namespace Siemens.VirtualPlatform.Middleware
{
	public class VMxNotifyableTimekeeper
	{
		/// constructor
		public VMxNotifyableTimekeeper(IMWComponentInfo componentInfo, IMWSampleDataChanged sampleDataChangeHandler)
		{
			_componentInfo = componentInfo;
			_sampleDataChangeHandler = sampleDataChangeHandler;
			// Reset sets the starting values, including MinTimeSpan at TimeSpan.MaxValue, so any
			// first measurement is smaller and becomes the minimum.
			Reset();
		}

		/// min timespan property
		public TimeSpan MinTimeSpan
		{
			get { return _minCycleTime; }
			private set
			{
				_minCycleTime = value;
				if (_componentInfo != null)
				{
					if (_sampleDataChangeHandler != null)
						_sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.ComponentMinTime, _componentInfo.Id, value.Ticks);
				}
			}
		}

		/// max timespan property
		public TimeSpan MaxTimeSpan
		{
			get { return _maxCycleTime; }
			private set
			{
				_maxCycleTime = value;
				if (_componentInfo != null)
				{
					if (_sampleDataChangeHandler != null)
						_sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.ComponentMaxTime, _componentInfo.Id, value.Ticks);
				}
			}
		}

		/// average timespan property
		public TimeSpan AvgTimeSpan
		{
			get { return GetAvgTimeSpan(); }
			private set
			{
				// The value argument is ignored; the average lives in _ticksAverage, and this only
				// resends it.
				NotifyAvgTimeSpanChanged();
			}
		}
		
		// boot time property
		public TimeSpan BootTimeSpan
		{
			get { return _bootTime; }
			private set
			{
				_bootTime = value;
				if (_componentInfo != null)
				{
					if (_sampleDataChangeHandler != null)
						_sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.ComponentBootTime, _componentInfo.Id, value.Ticks);
				}
			}
		}

		// shutdown time property
		public TimeSpan ShutdownTimeSpan
		{
			get { return _shutdownTime; }
			private set
			{
				_shutdownTime = value;
				if (_componentInfo != null)
				{
					if (_sampleDataChangeHandler != null)
						_sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.ComponentShutdownTime, _componentInfo.Id, value.Ticks);
				}
			}
		}

		/// reset the timekeeper
		public void Reset()
		{
			// Fields are written directly, not through the properties, so a reset sends no
			// notifications and leaves the stopwatches as they are.
			_minCycleTime = TimeSpan.MaxValue;
			_maxCycleTime = TimeSpan.Zero;
			_bootTime = TimeSpan.Zero;
			_shutdownTime = TimeSpan.Zero;
			_ticksAverage = 0;
			_cycleCount = 0;
		}

		/// Start the stopwatch for execute measurement
		public void StartExecuteTiming()
		{
			_stopWatchExecute = new Stopwatch();
			_stopWatchExecute.Start();
		}

		/// Stop the stopwatch for execute measurement
		public void StopExecuteTiming()
		{
			if (_stopWatchExecute == null)
				return;

			_stopWatchExecute.Stop();
			TimeSpan newTimeSpan = _stopWatchExecute.Elapsed;

			// Max starts at zero and min at MaxValue, so on the first cycle both branches normally
			// fire.
			if (newTimeSpan.CompareTo(MaxTimeSpan) > 0)
			{
				MaxTimeSpan = newTimeSpan;
			}
			if (newTimeSpan.CompareTo(MinTimeSpan) < 0)
			{
				MinTimeSpan = newTimeSpan;
			}
			
			// The average is updated after min and max and then sent, giving one notification per
			// changed value.
			_ticksAverage = CalcAverage(_ticksAverage, newTimeSpan.Ticks);
			NotifyAvgTimeSpanChanged();
		}

		/// start the stopwatch for boot time measurement
		public void StartBootTiming()
		{
			_stopWatchBoot = new Stopwatch();
			_stopWatchBoot.Start();
		}

		/// stop the stopwatch for boot time measurement
		public void StopBootTiming()
		{
			if (_stopWatchBoot == null)
				return;

			_stopWatchBoot.Stop();
			BootTimeSpan = _stopWatchBoot.Elapsed;
		}

		/// start the stopwatch for shutdown time measurement
		public void StartShutdownTiming()
		{
			_stopWatchShutdown = new Stopwatch();
			_stopWatchShutdown.Start();
		}

		/// stop the stopwatch for shutdown time measurement
		public void StopShutdownTiming()
		{
			if (_stopWatchShutdown == null)
				return;

			_stopWatchShutdown.Stop();
			ShutdownTimeSpan = _stopWatchShutdown.Elapsed;
		}

		/// time values string (boot,shutdown,min,max,avg)
		public string GetTimeValuesString()
		{
			// Min shows TimeSpan.MaxValue until an execute measurement has been stopped since the
			// last reset.
			return "" + BootTimeSpan + "," +
									ShutdownTimeSpan + "," +
									MinTimeSpan + "," +
									MaxTimeSpan + "," +
									AvgTimeSpan;
		}

		/// short time values string (boot and shutdown)
		public string GetShortTimeValuesString()
		{
			return "" + BootTimeSpan + "," +
									ShutdownTimeSpan;
		}

		/// calulate and return the average value for TimeSpans in TimeSpan format
		private TimeSpan GetAvgTimeSpan()
		{
			return new TimeSpan(_ticksAverage);
		}

		/// calculates average for long values and return a long
		private long CalcAverage(long oldAverage, long newValue)
		{
			const int numberOfCyclesForAverage = 2000;
			// The count stops at 2001, after which each new value weighs 1/2001 and the average
			// keeps following recent cycles instead of freezing.
			if (_cycleCount <= numberOfCyclesForAverage)
				_cycleCount += 1;

			// Weighted mean old*(n-1)/n + new/n: at n=1 the old average drops out, so 100 ticks
			// gives 100; at n=2 with 300 ticks, 100/2 + 300/2 = 200.
			double oldAveragePart = Convert.ToDouble(oldAverage) * ((Convert.ToDouble(_cycleCount - 1)
			) / Convert.ToDouble(_cycleCount));
			double newValuePart = Convert.ToDouble(newValue) / Convert.ToDouble(_cycleCount);
			return VCTypeDoubleConverter.ToInt64(oldAveragePart + newValuePart);
		}

		/// notify handler
		private void NotifyAvgTimeSpanChanged()
		{
			// Unlike the property setters, this traces a missing component info or handler as an
			// error, so a timekeeper without component info logs it on every StopExecuteTiming.
			if ((_componentInfo == null) || (_sampleDataChangeHandler == null))
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access component Info or component Handler");
				return;
			}

			_sampleDataChangeHandler.SampleDataChanged(VMxSampleTypeEnum.ComponentAvgTime, _componentInfo.Id, GetAvgTimeSpan().Ticks);
		}

		// data members
		private TimeSpan _minCycleTime;
		private TimeSpan _maxCycleTime;
		private TimeSpan _bootTime;
		private TimeSpan _shutdownTime;
		private long _ticksAverage;
		private int _cycleCount;
		private Stopwatch _stopWatchExecute;
		private Stopwatch _stopWatchBoot;
		private Stopwatch _stopWatchShutdown;

		private readonly IMWSampleDataChanged _sampleDataChangeHandler;
		private readonly IMWComponentInfo _componentInfo;
	}
}
