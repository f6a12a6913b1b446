/*
 * Builds one static metering profile from the constants below and, on construction, registers it
 * with MeterSlots, keeping the returned cache for callers through Cache.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;

namespace TempestDante.Metering
{
    internal sealed class MeterValuesRegistration
    {
        public const MeterDomain Domain = MeterDomain.DecimalDbInput;
        public const short ProfileIndex = 0x1;
        public const int SlotCount = 0x2000;

        private readonly MeterValuesCache cache;
        internal MeterValuesRegistration()
        {
            cache = MeterSlots.RegisterMetering(profile);
        }

        /// <summary>
        /// Static, so it is initialized before any constructor runs, and every instance registers
        /// this same profile object.
        /// </summary>
        private static readonly MeteringProfile profile = new MeteringProfile(
            Domain, 
            ProfileIndex,
            SlotCount)
        {
            SignalFormat = SignalFormat.Linear16,
            LatchOverloads = true
        };

        public MeterValuesCache Cache => cache;
    }
}
