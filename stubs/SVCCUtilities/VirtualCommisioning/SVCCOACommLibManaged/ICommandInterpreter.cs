// Stand-in for the outside OA communication library: the middleware side that acts on a command.
using Siemens.VirtualCommisioning.SVCCOA;

namespace Siemens.VirtualCommisioning.SVCCOACommLibManaged
{
    /// <summary>
    /// Acts on one received command and sends its reply itself (through an <see cref="IResponse"/>).
    /// </summary>
    public interface ICommandInterpreter
    {
        /// <summary>Acts on the command; true if it was a valid command that succeeded.</summary>
        bool InterpretCommand(command receivedCommand);
    }
}
