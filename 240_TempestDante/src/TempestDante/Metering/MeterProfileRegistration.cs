/*
 * Registers one static metering profile with MeterSlots, using the format domain, index 1, dB
 * values and latched overloads, and exposes the values cache that comes back.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace TempestDante.Metering
{
    sealed class MeterProfileRegistration
    {
        public const MeterDomain Domain = MeterDomain.Format;
        public const short DomainIndex = 1;
        public const int SlotFlags = 8192;
        static readonly MeteringProfile profile = new MeteringProfile(MeterDomain.Format, DomainIndex, SlotFlags)
        {
            SignalFormat = SignalFormat.Db,
            LatchOverloads = true
        };

        readonly MeterValuesCache cache;
        /// <summary>
        /// Each new instance registers the same shared profile again.
        /// </summary>
        internal MeterProfileRegistration() => cache = MeterSlots.RegisterMetering(profile);
        public MeterValuesCache Values => cache;
    }
}
