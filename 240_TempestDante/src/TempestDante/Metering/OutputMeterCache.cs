/*
 * Registers an output-domain metering profile with MeterSlots when constructed and exposes the
 * values cache that registration returns. The profile reports meter power with overloads latched;
 * the public constants carry the same domain and 0x2000 slot count it is built with.
 */
namespace TempestDante.Metering {
    using System;

    using global::PRIRORA.MeterSlotsLib;
    using global::PRIRORA.NetworkTypes;

    internal sealed class OutputMeterCache {

        public const MeterDomain Domain = MeterDomain.Output;

        public const Int16 ProfileIndex = 1;

        public const Int32 SlotCount = 0x2000;

        readonly MeterValuesCache cache;

        internal OutputMeterCache() {

            // Each new instance registers again, always with the one shared static profile.
            cache = MeterSlots.RegisterMetering(profile);
        }

        /// <summary>
        /// Static initializers run before the first instance constructor, so profile is already set
        /// when the constructor reads it.
        /// </summary>
        static readonly MeteringProfile profile = new MeteringProfile(

            MeterDomain.Output,

            1,

            0x2000,

            1

        ) {

            SignalFormat = SignalFormat.MeterPower,

            LatchOverloads = true
        };

        public MeterValuesCache Cache => cache;
    }
}
