/*
 * Checks that a received command has, at a given position in its parameter list, a non-null
 * parameter whose name matches exactly. It traces the reason and returns false at the first failed
 * check. The index and name are validated before the command is touched, then the list, the count,
 * the entry and finally its name.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Siemens.VirtualPlatform.Middleware
{
    // ReSharper disable once UnusedType.Global
    internal static class VMxOAStaticCommandTools
    {
        /// <summary>
        /// Only the parameter's presence and name are checked, not its type or value.
        /// </summary>
        public static bool CheckForCommandParameter(command receivedCommand, int index, string name)
        {
            if (index < 0)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid index!");
                return false;
            }
            if (string.IsNullOrEmpty(name))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter name!");
                return false;
            }
            if (receivedCommand.parameter == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter list!");
                return false;
            }
            // The list must hold at least index + 1 entries; for example, index 3 with three
            // parameters gives 3 < 4 and fails.
            if (receivedCommand.parameter.Count() < index + 1)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "command " + receivedCommand.name + " received with wrong number of parameters " + receivedCommand.parameter.Count());
                return false;
            }
            if (receivedCommand.parameter[index] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "parameter of command " + receivedCommand.name + " is null");
                return false;
            }
            // The comparison is ordinal and case-sensitive.
            if (receivedCommand.parameter[index].name != name)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "command " + receivedCommand.name + "has wrong parameter " + receivedCommand.parameter[index].name);
                return false;
            }
            return true;
        }
    }
}
