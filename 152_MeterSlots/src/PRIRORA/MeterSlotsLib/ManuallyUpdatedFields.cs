/*
 * Bit flags naming which meter fields are updated manually; values combine with OR.
 */
using System;

namespace PRIRORA.MeterSlotsLib
{
       [Flags]
        public enum ManuallyUpdatedFields
        {
            None = 0,
            SlotVal = 1 << 0,
            PeakHoldVal = 1 << 1,
            Overload = 1 << 2
        }
    }
