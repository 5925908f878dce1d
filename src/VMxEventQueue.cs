/*
 * Names a first-in, first-out queue of VMxEventData items as its own type.
 */
using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxEventQueue : Queue<VMxEventData>
    {
    }
}
