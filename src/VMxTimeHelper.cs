/*
 * Keeps an expected point in local time, set at construction or by SetToNow, that can be moved by
 * millisecond steps and compared with the current clock. The difference is stored time minus now.
 * A positive value means the expected time is still ahead, and a negative value means it has
 * passed.
 */
#region Using Directives
using System;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

#endregion

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxTimeHelper : IMWTimeHelper
    {
        private DateTime _dateTime;

        public VMxTimeHelper()
        {
            _dateTime = DateTime.Now;
        }

        public void SetToNow()
        {
            _dateTime = DateTime.Now;
        }

        /// <summary>
        /// For example, a stored time 250 ms in the future gives 250, and one 100 ms in the past
        /// gives -100. If the converter throws ArgumentOutOfRangeException, the method returns 0.
        /// </summary>
        public int GetTimeDifferenceToNowInMilliseconds()
        {
            int timeDiffInMs = 0;

            try
            {
                timeDiffInMs =
                    VCTypeDoubleConverter.ToInt32(_dateTime.Subtract(DateTime.Now).TotalMilliseconds);
            }
            catch (ArgumentOutOfRangeException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "error subtract time -> argument out of range:{0}", e.ToString());
            }

            return timeDiffInMs;
        }

        /// <summary>
        /// Negative values move the expected time back. If the result is out of range, the time is
        /// reset to now, so the next difference starts near zero.
        /// </summary>
        public void AddMillisecondsToExpectedDateTime(int millisecondsToAdd)
        {
            try
            {
                _dateTime = _dateTime.AddMilliseconds(millisecondsToAdd);
            }
            catch (ArgumentOutOfRangeException e)
            {
                _dateTime = DateTime.Now;
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "add milliseconds to expected DateTime -> argument out of range:{0}",
                    e.ToString());
            }
        }
    }
}
