/*
 * Holds one command name with up to three string parameters and an explicit parameter count. The
 * constructors chain, each calling the one with one parameter fewer and then raising
 * ParameterCount. The three-parameter form, for example, sets 0, then the command, then 1, 2 and
 * 3, with each parameter in turn. Parameters that are not passed stay null. ParameterCount is a
 * plain settable property and is not derived from which parameters are non-null.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    public class MWXmlPerformCommand
    {
        public MWXmlPerformCommand()
        {
            ParameterCount = 0;
        }

        public MWXmlPerformCommand(string command) : this()
        {
            this.Command = command;
        }

        public MWXmlPerformCommand(string command, string parameter1): this(command)
        {
            this.ParameterCount = 1;
            this.Parameter1 = parameter1;
        }

        public MWXmlPerformCommand(string command, string parameter1, string parameter2) : this(command, parameter1)
        {
            this.ParameterCount = 2;
            this.Parameter2 = parameter2;
        }

        public MWXmlPerformCommand(string command, string parameter1, string parameter2, string parameter3) : this(command,  parameter1, parameter2)
        {
            this.ParameterCount = 3;
            this.Parameter3 = parameter3;
        }

        public string Command { get; set; }

        public int ParameterCount { get; set; }

        public string Parameter1 { get; set; }

        public string Parameter2 { get; set; }

        public string Parameter3 { get; set; }


        /// <summary>
        /// Uses the invariant culture; null properties are shown as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "XmlPerfomCommand: Command={0}, ParameterCount={1}, Parameter1={2} Parameter2={3} Parameter3={4}", Command, ParameterCount, Parameter1, Parameter2, Parameter3);
        }
    }

}
