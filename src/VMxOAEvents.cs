/*
 * Defines event ids as single-bit flags, so several events can share one 64-bit word and be tested
 * with bitwise AND.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// VMx OA events
    /// </summary>
    public class VMxOAEvents
    {
        /// <summary>
        /// Zero has no bit set, so it can never match a mask test. The manager discards it as "no
        /// event".
        /// </summary>
        public const ulong VMXOA_EVENT_UNKNOWN = 0;
        public const ulong VMXOA_EVENT_NCK_IPO = 1;
        public const ulong VMXOA_EVENT_NCK_COMMUNICATION_READY = 2;
        public const ulong VMXOA_EVENT_NCK_BOOT_READY = 4;

        /// <summary>
        /// Channel-level NCK events start at bit 8, separate from the basic NCK bits 0 to 2.
        /// </summary>
        public const ulong VMXOA_EVENT_NCK_CHANNEL_NEW_MOTION = 1 << 8; // 0x00000100
        public const ulong VMXOA_EVENT_NCK_CHANNEL_NEW_BLOCK = 1 << 9; // 0x00000200
        public const ulong VMXOA_EVENT_NCK_CHANNEL_CONFIG_CHANGED = 1 << 10; // 0x00000400

        // PLC Sim Advanced events
        public const ulong VMXOA_EVENT_PLC_OB1 = 1 << 16; // 0x00010000
        /// <summary>
        /// PLC events use bits 16 to 18. Status is bit 18 and the hardware-config change is bit 17,
        /// so the declaration order does not follow bit order.
        /// </summary>
        public const ulong VMXOA_EVENT_PLC_STATUS = 1 << 18; // 0x00040000
        public const ulong VMXOA_EVENT_PLC_HWCONFIG_CHANGED = 1 << 17; // 0x00020000
    }
}
