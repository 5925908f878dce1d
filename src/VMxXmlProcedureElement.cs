/*
 * Describes one procedure: its name, whether scheduling is suspended while it runs, its progress
 * settings, and the queue of actions to execute.
 */
using System.Globalization;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;


namespace Siemens.VirtualPlatform.Middleware
{  
   public class VMxXmlProcedureElement : IMWXmlProcedureElement
   {
      public string Name { get; set; }
      public bool SuspendScheduling { get; set; }
      public bool EnableProgress { get; set; }
      public VMxProgressTextEnum ProgressText { get; set; }

      public IMWXmlActionQueue Actions { get; set; }

      /// <summary>
      /// Formats every property with the invariant culture for trace output, including the action
      /// queue's own text.
      /// </summary>
      public override string ToString()
      {
         return string.Format(CultureInfo.InvariantCulture,
            "VCXmlProcedureElement: Name={0}, SuspendScheduling={1}, EnableProgess={2}, ProgressTextResource={3}, Actions={4}",
                    Name, SuspendScheduling.ToString(), EnableProgress.ToString(), ProgressText, Actions.ToString());
      }
   }
}
