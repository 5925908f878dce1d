using System;
using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware
{
    /************************************************************************************//**
    * @brief Converts an event value with multiple bits into a list of single events      *
    * @ingroup middleware-components-VMxMiddleware-OA
    ***************************************************************************************/
    public class VMxOABitEventConverter
    {
        /***************************************************//**
        * @brief Gets the list of events from the given bit value.
        * @param eventBitVal One or more events
        * @return List of events
        ********************************************************/
        public List<UInt64> GetEventsListFromBitValue(UInt64 eventBitVal)
        {
            // Each set bit becomes its own entry, ordered from the lowest bit to the highest, so
            // 0x5 gives { 0x1, 0x4 }; zero gives an empty list.
            List<UInt64> retList = new List<UInt64>();
            UInt64 bitVal = 1;

            // All 64 positions are tested; after the last shift bitVal overflows to zero, but the
            // loop has ended by then.
            for (UInt32 pos = 0; pos < 64; pos++)
            {
                if ((eventBitVal & bitVal) == bitVal)
                {
                    retList.Add(bitVal);
                }

                bitVal <<= 1;
            }

            return retList;
        }
    }
}
