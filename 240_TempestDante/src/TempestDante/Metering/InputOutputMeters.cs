using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using Optional = PRIRORA.MeterSlotsLib.SignalFormat;
namespace TempestDante.Metering
{
    internal sealed class InputOutputMeters
    {
        /// <summary>
        /// The <see cref="MeterDomain"/> this addon handles.
        /// </summary>
        public const MeterDomain MeterDomain = PRIRORA.NetworkTypes.MeterDomain.InputOutput;
        /// <summary>
        /// The profile block number.
        /// </summary>
        public const short BlockNumber = 1;
        /// <summary>
        /// The size of the profile.
        /// </summary>
        public const int ProfileSize = 8192;
        private readonly MeterValuesCache meters;
        /// <summary>
        /// Each instance registers the shared static profile again, so every construction makes its
        /// own registration.
        /// </summary>
        internal InputOutputMeters() =>
            meters = MeterSlots.RegisterMetering(profile);
        /// <summary>
        /// ProfileSize is 8192, which matches slots 0 to 8191 in SlotLimits.
        /// </summary>
        private static readonly MeteringProfile profile =
            new MeteringProfile(MeterDomain, BlockNumber, (uint)ProfileSize)
            {
                SignalFormat = Optional.Int32,
                LatchOverloads = true,
            };
        /// <summary>
        /// The input/output meters.
        /// </summary>
        public MeterValuesCache Meters => meters;
    }
}
