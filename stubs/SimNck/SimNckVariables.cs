// Stand-in for the NC kernel's variable memory: the entries of its catalog NCK_CATALOG, where
// each value lives in the catalog's value area, and the machine variables (machine data,
// R-parameters, tool offsets) that it keeps in the project file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// The variables of the NC kernel and the fixed place (slot, 8 bytes each, counted from the
    /// start of the value area) of every value:
    /// slots 0..9 the entries the middleware and OA clients read (LastError ... ToolDataChangeArea),
    /// slot 10 machine datum NCK.MD10050_MN_SYSCLOCK_CYCLE_TIME (seconds),
    /// slots 11..110 the R-parameters NCK.R[0] .. NCK.R[99],
    /// slots 111..210 the tool offsets NCK.TC_DPp[t,d] (p 1..25, t 1..4, d 1).
    /// R-parameters and tool offsets are reached through pattern records; the NC kernel adds the
    /// record of one of them on AddCatalogEntry.
    /// </summary>
    internal static class SimNckVariables
    {
        public const string LastError = "LastError";
        public const string LastErrorData = "LastErrorData";
        public const string LastAddedVariable = "LastAddedVariable";
        public const string Events = "Events";
        public const string ReadNumericDataResult = "ReadNumericDataResult";
        public const string CycleCounter = "CycleCounter";
        public const string Timeout = "Timeout";
        public const string ForeignProcessId = "ForeignProcessID";
        public const string JobListCount = "JobListCount";
        public const string ToolDataChangeArea = "ToolDataChangeArea";
        public const string SysClockCycleTime = "NCK.MD10050_MN_SYSCLOCK_CYCLE_TIME";

        public const int RParameterCount = 100;
        public const int ToolCount = 4;
        public const int EdgeCount = 1;
        public const int ToolParameterCount = 25;

        /// <summary>Default of MD10050: 2 ms basic system clock cycle.</summary>
        public const double DefaultSysClockCycleTime = 0.002;

        public const int SlotSize = 8;
        public const int SlotCount = FirstToolSlot + ToolCount * EdgeCount * ToolParameterCount;

        private const int SysClockSlot = 10;
        private const int FirstRSlot = 11;
        private const int FirstToolSlot = FirstRSlot + RParameterCount;

        private static readonly Regex RName = new Regex(@"^NCK\.R\[([0-9]+)\]$", RegexOptions.CultureInvariant);
        private static readonly Regex ToolName = new Regex(@"^NCK\.TC_DP([0-9]+)\[([0-9]+),([0-9]+)\]$", RegexOptions.CultureInvariant);

        /// <summary>
        /// The records the catalog starts with, in table order: name, type, access, slot. Names
        /// starting with '^' are the pattern records (their value points at the first member).
        /// </summary>
        public static IList<Tuple<string, VMxOADataTypeEnum, VMxOAAccessEnum, int>> InitialRecords
        {
            get
            {
                return new List<Tuple<string, VMxOADataTypeEnum, VMxOAAccessEnum, int>>
                {
                    Tuple.Create(LastError, VMxOADataTypeEnum.SignedInt8, VMxOAAccessEnum.Read, 0),
                    Tuple.Create(LastErrorData, VMxOADataTypeEnum.SignedInt32, VMxOAAccessEnum.Read, 1),
                    Tuple.Create(LastAddedVariable, VMxOADataTypeEnum.UnsignedInt32, VMxOAAccessEnum.Read, 2),
                    Tuple.Create(Events, VMxOADataTypeEnum.UnsignedInt64, VMxOAAccessEnum.Read, 3),
                    Tuple.Create(ReadNumericDataResult, VMxOADataTypeEnum.UnsignedInt64, VMxOAAccessEnum.Read, 4),
                    Tuple.Create(CycleCounter, VMxOADataTypeEnum.UnsignedInt64, VMxOAAccessEnum.Read, 5),
                    Tuple.Create(Timeout, VMxOADataTypeEnum.UnsignedInt32, VMxOAAccessEnum.Read, 6),
                    Tuple.Create(ForeignProcessId, VMxOADataTypeEnum.UnsignedInt32, VMxOAAccessEnum.Read, 7),
                    Tuple.Create(JobListCount, VMxOADataTypeEnum.UnsignedInt32, VMxOAAccessEnum.Read, 8),
                    Tuple.Create(ToolDataChangeArea, VMxOADataTypeEnum.UnsignedInt32, VMxOAAccessEnum.Read, 9),
                    Tuple.Create(SysClockCycleTime, VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, SysClockSlot),
                    Tuple.Create(RParameterName(0), VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, FirstRSlot),
                    Tuple.Create(RParameterName(1), VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, FirstRSlot + 1),
                    Tuple.Create(@"^NCK\.R\[[0-9]+\]", VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, FirstRSlot),
                    Tuple.Create(@"^NCK\.TC_DP[0-9]+\[[0-9]+,[0-9]+\]", VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, FirstToolSlot),
                };
            }
        }

        /// <summary>
        /// All machine variables, the values the project file keeps: name and slot.
        /// </summary>
        public static IEnumerable<Tuple<string, int>> MachineVariables
        {
            get
            {
                yield return Tuple.Create(SysClockCycleTime, SysClockSlot);
                for (int i = 0; i < RParameterCount; i++)
                {
                    yield return Tuple.Create(RParameterName(i), FirstRSlot + i);
                }
                for (int slot = FirstToolSlot; slot < SlotCount; slot++)
                {
                    int p, t, d;
                    ToolParameterOfSlot(slot, out p, out t, out d);
                    yield return Tuple.Create(ToolParameterName(p, t, d), slot);
                }
            }
        }

        public static string RParameterName(int index)
        {
            return string.Format(CultureInfo.InvariantCulture, "NCK.R[{0}]", index);
        }

        public static string ToolParameterName(int parameter, int tool, int edge)
        {
            return string.Format(CultureInfo.InvariantCulture, "NCK.TC_DP{0}[{1},{2}]", parameter, tool, edge);
        }

        /// <summary>
        /// Finds the slot of a member of a variable family (R-parameter or tool offset); only
        /// the exact spelling the NC kernel uses (no leading zeros) and indexes in range.
        /// </summary>
        public static bool TryGetFamilySlot(string name, out int slot, out bool isToolData)
        {
            slot = -1;
            isToolData = false;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            Match match = RName.Match(name);
            int index;
            if (match.Success && int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out index) &&
                index < RParameterCount && RParameterName(index) == name)
            {
                slot = FirstRSlot + index;
                return true;
            }

            match = ToolName.Match(name);
            int p, t, d;
            if (match.Success &&
                int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out p) &&
                int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out t) &&
                int.TryParse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture, out d) &&
                p >= 1 && p <= ToolParameterCount && t >= 1 && t <= ToolCount && d >= 1 && d <= EdgeCount &&
                ToolParameterName(p, t, d) == name)
            {
                slot = FirstToolSlot + ((t - 1) * EdgeCount + (d - 1)) * ToolParameterCount + (p - 1);
                isToolData = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for the slot of a tool offset.
        /// </summary>
        public static bool IsToolDataSlot(int slot)
        {
            return slot >= FirstToolSlot && slot < SlotCount;
        }

        /// <summary>
        /// Parameter, tool and edge number of a tool-offset slot.
        /// </summary>
        public static void ToolParameterOfSlot(int slot, out int parameter, out int tool, out int edge)
        {
            int index = slot - FirstToolSlot;
            parameter = index % ToolParameterCount + 1;
            edge = index / ToolParameterCount % EdgeCount + 1;
            tool = index / (ToolParameterCount * EdgeCount) + 1;
        }
    }
}
