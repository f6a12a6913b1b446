using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace TempestDante.Metering
{
    /// <summary>
    /// Registers meter slots.
    /// </summary>
    internal sealed class MeteringRegistration
    {
        #region Constants
        /// <summary>
        /// Indicates the meter domain we will be registering.
        /// </summary>
        public const MeterDomain Domain = MeterDomain.Meters;
        /// <summary>
        /// Indicates the first slot index used for audio metering.
        /// </summary>
        public const short FirstSlot = 1;
        /// <summary>
        /// Indicates the maximum number of audio sample values allowed.
        /// </summary>
        public const int MaxSampleValues = 8192;
        #endregion

        #region Fields
        // Maintain our reference.
        private readonly MeterValuesCache cache;

        /// <summary>
        /// Indicates the metering profile.
        /// </summary>
        private static readonly MeteringProfile profile = new MeteringProfile(
            Domain, FirstSlot, MaxSampleValues)
        {
            SignalFormat = SignalFormat.UInt16,
            LatchOverloads = true
        };
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes this instance of the <see cref="MeteringRegistration"/> type.
        /// </summary>
        internal MeteringRegistration()
        {
            // Registration happens once per instance in the constructor, and every instance shares
            // the single static profile: 8192 UInt16 sample values starting at slot 1, with
            // overloads latched.
            cache = MeterSlots.RegisterMetering(profile);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the meter value cache representing the supported channel slots for the device.
        /// </summary>
        public MeterValuesCache Cache => cache;
        #endregion
    }
}
