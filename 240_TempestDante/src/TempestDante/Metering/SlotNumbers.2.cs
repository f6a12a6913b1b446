/*
 * IsValidSlot rejects 0, the no-slot value, and anything above 0x1FFF; GetFirst gives 1, where
 * allocation scans begin.
 */
namespace TempestDante.Metering {
    using System;

    internal static class SlotNumbers {

        public const Int32 None = 0;

        public const Int32 Maximum = 0x1FFF;

        public static Int32 GetFirst() => None + 1;

        public static Boolean IsValidSlot(

            this Int32 slot

        ) => slot != None && slot <= Maximum;
    }
}
