/*
 * Pairs an event name with the name of the procedure to run for it, and gives a culture-invariant
 * text form for traces.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace Siemens.VirtualPlatform.Middleware
{
   public class VCXmlEventProcedureElement
   {
      public string EventName { get; set; }
      public string Procedure { get; set; }

      public override string ToString()
      {
         return string.Format(CultureInfo.InvariantCulture, "VCXmlEventProcedureElement: EventName={0}, Procedure={1}",
                           EventName, Procedure);
      }
   }
}
