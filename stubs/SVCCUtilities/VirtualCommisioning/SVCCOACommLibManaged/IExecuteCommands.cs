// Stand-in for the outside OA communication library: what the pipe connector hands each message to.
namespace Siemens.VirtualCommisioning.SVCCOACommLibManaged
{
    /// <summary>
    /// Takes one framed message (the XML text of a command) received from a client.
    /// </summary>
    public interface IExecuteCommands
    {
        /// <summary>Parses and executes the command text; true if it was executed successfully.</summary>
        bool ExecuteCommand(string commandText);
    }
}
