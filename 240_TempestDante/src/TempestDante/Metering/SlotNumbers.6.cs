/*
 * Defines slot number limits: zero means no slot, numbering starts at 1, and IsValidSlot rejects
 * zero and anything above 8191.
 */
namespace TempestDante.Metering
{
    internal static class SlotNumbers
    {
        public const int NoSlot = 0;
        public const int MaximumSlot = ((0x20 * 0x100) - 1);

        public static int InitialSlot()
        {
            return 1;
        }

        public static bool IsValidSlot(this int slot)
        {
            return (slot != NoSlot) && (slot <= MaximumSlot);
        }
    }
}
