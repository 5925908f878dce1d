using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Helper to deal with ActiveProcess: To hold FileName and ModuleName
    /// </summary>
    static class ActiveProcessHelper
    {
        /// <summary>
        /// Convert array to list
        /// </summary>
        /// <param name="activeProcessArray">active process array</param>
        /// <returns></returns>
        public static List<IVCActiveProcess> ToActiveProcessList(this ActiveProcess[] activeProcessArray)
        {
            List<IVCActiveProcess> list = new List<IVCActiveProcess>();
            // A null array throws here; an empty array gives an empty list.
            foreach (ActiveProcess activeProcess in activeProcessArray)
            {
                list.Add(new VCActiveProcess(activeProcess.Pid, activeProcess.ModuleName, activeProcess.FileName));
            }

            return list;
        }

        /// <summary>
        /// Copy list to array
        /// </summary>
        /// <param name="source">list</param>
        /// <param name="target">array</param>
        /// <param name="startIndex">start index in target array from which to start copy source list</param>
        public static void CopyTo(this List<IVCActiveProcess> source, ActiveProcess[] target, int startIndex)
        {
            // The target must have room from startIndex for the whole list, or an
            // IndexOutOfRangeException is thrown part-way through, after some elements have been
            // written.
            int index = startIndex;
            foreach (IVCActiveProcess ap in source)
            {
                // Each list entry is copied into a new ActiveProcess, so the array does not share
                // objects with the list.
                target[index] = new ActiveProcess { Pid = ap.Pid, ModuleName = ap.ModuleName, FileName = ap.FileName };
                index++;
            }
        }
    }
}
