/*
 * A receive-side pair driver built on a GpiChannelDomainsBuilder for the given slot and pair
 * number. It has its own trace source and parameter prefix, and unlike the transmit pair driver it
 * implements neither IOwnable nor ISnapshottable.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputPairDriver : DanteDeviceIO
    {
        private IBuildsRenraTroDeviceParameters _conMonBuilder;

        public DigitalInputPairDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Rx))
        {
            // The base constructor has already used slot by this point, so this assert checks the
            // value but does not guard the base call.
            PriroraAssert.Assert(slot != default(Slot));
        }

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");
        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioInput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _conMonBuilder;
        }

        public override SeverityTraceSource Trace => _trace;
    }
}
