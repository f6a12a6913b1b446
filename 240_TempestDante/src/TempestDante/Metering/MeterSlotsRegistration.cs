/*
 * Registers one metering profile with the MeterSlots library and keeps the meter values cache that
 * the registration returns. As a shared MEF export, one instance is created per container, so the
 * registration runs once, in the constructor, and MeterValues then hands out that same cache.
 */
using PRIRORA.MeterSlotsLib;
using System.ComponentModel.Composition;

namespace TempestDante.Metering
{
    /// <summary>
    /// Singleton that registers the metering profile with the MeterSlots library and owns the resulting meter values cache.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class MeterSlotsRegistration
    {
        public const short ProfileId = 1;
        public const short ProfileVersion = 1;
        /// <summary>
        /// 0x20 * 0x100 is 8192; SlotNumbers.MaximumSlot uses the same product minus one, 8191.
        /// </summary>
        public const int SlotModulus = 0x20 * 0x100;

        [ImportingConstructor]
        private MeterSlotsRegistration()
        {
            meterValuesCache = MeterSlots.RegisterMetering(profile);
        }

        private readonly MeterValuesCache meterValuesCache;

        /// <summary>
        /// Static initializers run before the constructor, so the profile is already built when
        /// RegisterMetering receives it.
        /// </summary>
        private static readonly MeteringProfile profile = new MeteringProfile(ProfileId, ProfileVersion, SlotModulus)
        {
            SignalFormat = SignalFormat.ShortPeakAndAverage,
            LatchOverloads = true
        };

        public MeterValuesCache MeterValues
        {
            get { return meterValuesCache; }
        }
    }
}
