/*
 * Builds XML perform-command payloads and delivers them either to one named middleware component
 * or to every component in the component list. Each public overload rejects null or empty
 * arguments, adds the command and its parameters to a fresh MWXmlPerformCommandBuilder, and hands
 * the builder's XML to one of two private senders. The single-target sender resolves the component
 * by name through a VMxProcedureTools built over the same component service. The broadcast sender
 * walks the list in ascending load order. Each rejected argument or failed step is traced at error
 * level and reported as false, not thrown.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWPerformCommandTool
    {
        /// <summary>
        /// The component service is the only state and may be null. Sends that pass argument checks
        /// then fail during lookup, not at construction.
        /// </summary>
        private readonly IMWComponentService _mwComponentService;

        public MWPerformCommandTool(IMWComponentService mwComponentService)
        {
            _mwComponentService = mwComponentService;
        }

        /// <summary>
        /// Targets one component with one parameter. An empty parameter1 fails the call just like
        /// an empty command or component name, so no parameterless single-target send is possible.
        /// </summary>
        public bool SendPerformCommand(string command, string componentName, string parameter1)
        {
            if (string.IsNullOrEmpty(command) ||
                string.IsNullOrEmpty(componentName) ||
                string.IsNullOrEmpty(parameter1))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            // A new builder per call keeps XML from earlier calls out of this payload.
            var xmlCommandBuilder = new MWXmlPerformCommandBuilder();
            xmlCommandBuilder.AddPerformCommand(command, parameter1);

            // The plain command name travels alongside the XML only for the repeated emptiness
            // check and the success trace.
            return SendXMLPerformCommand(command, componentName, xmlCommandBuilder.GetXmlPerfomCommand());
        }

        /// <summary>
        /// Same flow as the one-parameter overload, but both parameters are required and passed to
        /// the builder in order.
        /// </summary>
        public bool SendPerformCommand(string command, string componentName, string parameter1,
            string parameter2)
        {
            if (string.IsNullOrEmpty(command) ||
                string.IsNullOrEmpty(componentName) ||
                string.IsNullOrEmpty(parameter1) ||
                string.IsNullOrEmpty(parameter2))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            var xmlCommandBuilder = new MWXmlPerformCommandBuilder();
            xmlCommandBuilder.AddPerformCommand(command, parameter1, parameter2);

            return SendXMLPerformCommand(command, componentName, xmlCommandBuilder.GetXmlPerfomCommand());
        }

        /// <summary>
        /// All three parameters must be non-empty. The builder receives them in the given order.
        /// </summary>
        public bool SendPerformCommand(string command, string componentName, string parameter1,
            string parameter2, string parameter3)
        {
            if (string.IsNullOrEmpty(command) ||
                string.IsNullOrEmpty(componentName) ||
                string.IsNullOrEmpty(parameter1) ||
                string.IsNullOrEmpty(parameter2) ||
                string.IsNullOrEmpty(parameter3))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            var xmlCommandBuilder = new MWXmlPerformCommandBuilder();
            xmlCommandBuilder.AddPerformCommand(command, parameter1, parameter2, parameter3);

            return SendXMLPerformCommand(command, componentName, xmlCommandBuilder.GetXmlPerfomCommand());
        }


        /// <summary>
        /// Broadcast without parameters. Only the command itself is validated.
        /// </summary>
        public bool SendPerformCommandToAllComponents(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            var xmlCommandBuilder = new MWXmlPerformCommandBuilder();
            xmlCommandBuilder.AddPerformCommand(command);

            return SendXMLPerformCommandToAllComponents(command, xmlCommandBuilder.GetXmlPerfomCommand());
        }

        /// <summary>
        /// Broadcast with one required parameter.
        /// </summary>
        public bool SendPerformCommandToAllComponents(string command, string parameter1)
        {
            if (string.IsNullOrEmpty(command)
                || string.IsNullOrEmpty(parameter1))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            var xmlCommandBuilder = new MWXmlPerformCommandBuilder();
            xmlCommandBuilder.AddPerformCommand(command, parameter1);

            return SendXMLPerformCommandToAllComponents(command, xmlCommandBuilder.GetXmlPerfomCommand());
        }

        /// <summary>
        /// Broadcast with three parameters, each required to be non-empty.
        /// </summary>
        public bool SendPerformCommandToAllComponents(string command, string parameter1, string parameter2, string parameter3)
        {
            if (string.IsNullOrEmpty(command)
                || string.IsNullOrEmpty(parameter1)
                || string.IsNullOrEmpty(parameter2)
                || string.IsNullOrEmpty(parameter3))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            var xmlCommandBuilder = new MWXmlPerformCommandBuilder();
            xmlCommandBuilder.AddPerformCommand(command, parameter1, parameter2, parameter3);

            return SendXMLPerformCommandToAllComponents(command, xmlCommandBuilder.GetXmlPerfomCommand());
        }


        /// <summary>
        /// Repeats the argument check so that an empty string returned by GetXmlPerfomCommand is
        /// also caught before any component is touched.
        /// </summary>
        private bool SendXMLPerformCommand(string command, string componentName, string xmlCommand)
        {
            if (string.IsNullOrEmpty(command) ||
                string.IsNullOrEmpty(componentName) ||
                string.IsNullOrEmpty(xmlCommand))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            // Null here covers a missing service, a missing component list or a name that the list
            // does not resolve.
            var vmxComponent = GetComponent(componentName);
            if (vmxComponent == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component!");
                return false;
            }

            // The component's own false result is the only delivery failure detected. The error
            // trace names the component by its Info.Name.
            if (vmxComponent.PerformCommand(xmlCommand) == false)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send perform command to {0}!", vmxComponent.Info.Name);
                return false;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Perform command {0} has been send.", command);

            return true;
        }

        /// <summary>
        /// Delivers one XML payload to every component, in the order that the container's ascending
        /// load-order iterator yields them.
        /// </summary>
        private bool SendXMLPerformCommandToAllComponents(string command, string xmlCommand)
        {
            if (string.IsNullOrEmpty(command) ||
                string.IsNullOrEmpty(xmlCommand))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                return false;
            }

            if (_mwComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component service!");
                return false;
            }

            // The service, container and iterator are each checked for null, with a distinct
            // trace, so the log shows which level was unavailable.
            var vmxComponentContainer = _mwComponentService.GetComponentList();
            if (vmxComponentContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
                return false;
            }

            var vmxEnumerator = vmxComponentContainer.GetAscendingLoadOrderIterator();
            if (vmxEnumerator == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component enumerator!");
                return false;
            }

            IMWComponent vmxComponentTemp = null;

            // Stops at the first null entry or rejected command. Components visited earlier have
            // already received the command and are left as they are, while later ones receive
            // nothing. With an empty list the loop never runs and the method reports success.
            while (vmxEnumerator.MoveNext())
            {
                vmxComponentTemp = vmxEnumerator.Current;
                if (vmxComponentTemp == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component!");
                    return false;
                }

                if (vmxComponentTemp.PerformCommand(xmlCommand) == false)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send perform command to {0}!", vmxComponentTemp.Info.Name);
                    return false;
                }
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Perform command {0} has been send to all components.", command);

            return true;
        }

        /// <summary>
        /// Returns null, with a trace, when no component service was supplied.
        /// </summary>
        private IMWComponent GetComponent(string componentName)
        {
            if (_mwComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider!");
                return null;
            }

            // The scheduling and OA services are passed as null because GetVMxComponent uses only
            // the component service.
            var toolsProvider = new VMxProcedureTools(_mwComponentService, null, null);
            return toolsProvider.GetVMxComponent(componentName);
        }
    }
}
