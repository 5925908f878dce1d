/*
 * Gathers commands in insertion order and renders them as one XML string: a commands root with one
 * self-closing command element per entry. Each element carries the name, parameterCount and all
 * three parameter attributes, whether or not they were set. String values go through
 * SecurityElement.Escape, so characters such as quotes, ampersands and angle brackets cannot break
 * the attribute syntax.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWXmlPerformCommandBuilder
    {
        /// <summary>
        /// Kept in insertion order, which is the order of elements in the output. Nothing is ever
        /// removed.
        /// </summary>
        private readonly List<MWXmlPerformCommand> _performCommandContainer;
        public MWXmlPerformCommandBuilder()
        {
            this._performCommandContainer = new List<MWXmlPerformCommand>();
        }

        public void AddPerformCommand(string command, string parameter1, string parameter2, string parameter3)
        {
            this._performCommandContainer.Add(new MWXmlPerformCommand(command, parameter1, parameter2, parameter3));
        }

        public void AddPerformCommand(string command, string parameter1, string parameter2)
        {
            this._performCommandContainer.Add(new MWXmlPerformCommand(command, parameter1, parameter2));
        }

        public void AddPerformCommand(string command, string parameter1)
        {
            this._performCommandContainer.Add(new MWXmlPerformCommand(command, parameter1));
        }
        public void AddPerformCommand(string command)
        {
            this._performCommandContainer.Add(new MWXmlPerformCommand(command));
        }

        /// <summary>
        /// Stores the given reference, so later changes to that object appear in the next
        /// rendering. A null entry is accepted here but makes rendering throw when its Command is
        /// read.
        /// </summary>
        public void AddPerformCommand(MWXmlPerformCommand performCommand)
        {
            this._performCommandContainer.Add(performCommand);
        }

        /// <summary>
        /// An empty builder yields just the opening and closing commands tags. A null parameter
        /// makes Escape return null, which String.Format writes as an empty attribute, for example
        /// parameter2="". The count is formatted with the invariant culture.
        /// </summary>
        public string GetXmlPerfomCommand()
        {
            StringBuilder sb = new StringBuilder();
           
            sb.Append(@"<commands>");
            foreach (var performCommand in this._performCommandContainer)
            {
                sb.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, @"<command name=""{0}"" parameterCount=""{1}"" parameter1=""{2}"" parameter2=""{3}"" parameter3=""{4}""/>", SecurityElement.Escape(performCommand.Command), performCommand.ParameterCount, SecurityElement.Escape(performCommand.Parameter1), SecurityElement.Escape(performCommand.Parameter2), SecurityElement.Escape(performCommand.Parameter3)));
            }
            sb.Append(@"</commands>");

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the XML on every call instead of caching it.
        /// </summary>
        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "XmlPerformCommand: {0}", GetXmlPerfomCommand());
        }
    }




}
