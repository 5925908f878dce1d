/*
 * Gives a dictionary type, keyed by event type with event procedure elements as values, its own
 * name while adding no members to the VCDictionary base.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using Siemens.VirtualCommisioning.Utilities;
    using Siemens.VirtualPlatform.Middleware.Interfaces;

    public class VCXmlEventProcedureContainer : VCDictionary<VMxEventTypeEnum, VCXmlEventProcedureElement>
    {
   }
}
