/*
 * Represents one read-direction channel from GpiChannelDomainsBuilder as a Dante device I/O for a
 * given slot and input number. It has no snapshot or ownership support and only supplies its
 * parameter-name prefix, trace source and parameter builder.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed class ConnectionTokenActivityQueue : DanteDeviceIO
    {
        private IBuildsRenraTroDeviceParameters _parentBuilder;

        public ConnectionTokenActivityQueue(Slot slot, int inputNumber) : base(new GpiChannelDomainsBuilder(slot, inputNumber, IoStyle.Read))
        {
            PriroraAssert.Assert(slot != null);
        }

        /// <summary>
        /// One trace source is shared by every instance of this class.
        /// </summary>
        private static readonly SeverityTraceSource _severityTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");
        protected override string ParameterNamePrefix { get { return "MixedFormatStageBox.GpioInput."; } }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return _parentBuilder; }
        public override SeverityTraceSource Trace { get { return _severityTraceSource; } }
    }
}
