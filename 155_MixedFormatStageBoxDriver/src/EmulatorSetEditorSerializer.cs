/*
 * Defines a DanteDeviceIO for GPIO output parameters without ownership support. It builds its
 * domains from the slot and number with the Output I/O style and names its parameters under a
 * fixed prefix.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioOutputWithoutOwnershipDriver : DanteDeviceIO<GpioOutputWithoutOwnershipParameterId>
    {
        public GpioOutputWithoutOwnershipDriver(Slot slot, int number) : base(new GpiChannelDomainsBuilder(slot, number, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output))
        {
        }

        /// <summary>
        /// Static, so a single trace source is shared by all instances of this driver.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");

        public override SeverityTraceSource Trace { get { return trace; } }

        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutputWithoutOwnership.";
    }
}
