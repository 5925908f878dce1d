// Stand-in for the outside OA communication library: the way command handlers answer a client.
using System.Collections.Generic;
using Siemens.VirtualCommisioning.SVCCOA;

namespace Siemens.VirtualCommisioning.SVCCOACommLibManaged
{
    /// <summary>
    /// Sends the reply to an OA command back to the client.
    /// </summary>
    public interface IResponse
    {
        /// <summary>Replies with the result parameter only.</summary>
        bool SendResponse(command cmd, bool successful);

        /// <summary>Replies with the result parameter and a details parameter.</summary>
        bool SendResponse(command cmd, string detailParamValue, bool successful);

        /// <summary>Replies with the result parameter followed by the given parameters.</summary>
        bool SendResponseWithReturnValues(command cmd, List<parameter> lParams, bool successful);
    }
}
