/*
 * One shared composition part registers a single Dante metering profile when it is constructed and
 * hands out the meter values cache that the registration returns.
 */
using System.ComponentModel.Composition;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

// Container for the metering MeterValuesCache instance.
namespace PRIRORA.TempestDante.Metering
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MeteringPack
    {
        public const MeterDomain Domain = MeterDomain.Dante;
        public const short ProfileId = 1;
        /// <summary>
        /// 8192 slots is one more than SlotNumbers.Maximum, so slot numbers 1 through 8191 fit and
        /// 0 stays free as None.
        /// </summary>
        public const int SlotCount = 8192;

        private readonly MeterValuesCache cache;

        private static readonly MeteringProfile profile = new MeteringProfile(Domain, ProfileId, SlotCount, 1)
        {
            SignalFormat = SignalFormat.Logarithmic,
            LatchOverloads = true
        };

        [ImportingConstructor]
        internal MeteringPack()
        {
            cache = MeterSlots.RegisterMetering(profile);
        }

        public MeterValuesCache Cache
        {
            get { return cache; }
        }
    }
}
