/*
 * Registers one metering profile with fixed defaults each time an instance is built, and defines
 * the usable slot number range, whose top bound follows from the slot maximum.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace TempestDante.Metering
{
    internal sealed class MeterSlotsRegistration
    {
        // RegisterMetering() default values ...
        public const MeterDomain DefaultMeterDomain = MeterDomain.Dante;
        public const short DefaultMeterGroup        = 1;
        public const int MaximumNumberOfSlots       = 8192;

        private readonly MeterValuesCache valuesCache;

        static readonly MeteringProfile DefaultProfile = 
            new MeteringProfile(DefaultMeterDomain, DefaultMeterGroup, MaximumNumberOfSlots)
            {
                SignalFormat   = SignalFormat.Decibels,
                LatchOverloads = true
            };
        internal MeterSlotsRegistration() 
        {
            // Each new instance registers the shared profile and keeps the returned cache.
            this.valuesCache = MeterSlots.RegisterMetering(DefaultProfile);
        }
        public MeterValuesCache ValuesCache
        {
            get { return valuesCache; }
        }
    }
    internal static class SlotRangeExtensions
    {
        public const int LowerBound = 0;
        public const int UpperBound = MeterSlotsRegistration.MaximumNumberOfSlots - 1;


        public static int FirstSlot() { return LowerBound + 1; }

        public static bool IsValidSlot(this int slotNumber)
        {
            // Rejects only slot 0 and anything above UpperBound, so counting up from FirstSlot
            // with 8192 slots, the valid numbers run 1 through 8191.
            return slotNumber != LowerBound && slotNumber <= UpperBound;
        }
    } // SlotRangeExtensions

} // TempestDante.Metering
