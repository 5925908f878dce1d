// Stand-in for the outside OA communication library: turns received XML text into a command.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;

namespace Siemens.VirtualCommisioning.SVCCOACommLibManaged
{
    /// <summary>
    /// Deserializes the XML text of one message into a <see cref="command"/> and hands it to the
    /// interpreter once. The parser sends no reply of its own: replies come from the interpreter's
    /// handlers; text that is no command is traced and dropped.
    /// </summary>
    public class CommandParser : IExecuteCommands
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(command));

        private readonly ICommandInterpreter _interpreter;

        /// <summary>
        /// Joins the parser to the interpreter. The responder is the one the interpreter answers
        /// through; the parser itself never replies, so it does not keep it.
        /// </summary>
        public CommandParser(ICommandInterpreter interpreter, IResponse response)
        {
            _interpreter = interpreter;
        }

        /// <summary>
        /// Parses the text and calls InterpretCommand once; false if the text is no command or the
        /// interpreter reports failure.
        /// </summary>
        public bool ExecuteCommand(string commandText)
        {
            if (_interpreter == null)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "No command interpreter!");
                return false;
            }
            if (string.IsNullOrWhiteSpace(commandText))
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Empty command text!");
                return false;
            }

            command receivedCommand;
            try
            {
                using (StringReader reader = new StringReader(commandText))
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    receivedCommand = _serializer.Deserialize(xmlReader) as command;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Received text is no command: {0}", ex.Message);
                return false;
            }

            if (receivedCommand == null)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Received text is no command!");
                return false;
            }

            return _interpreter.InterpretCommand(receivedCommand);
        }
    }
}
