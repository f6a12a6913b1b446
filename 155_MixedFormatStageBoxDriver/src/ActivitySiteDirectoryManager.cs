/*
 * Defines a Dante device IO for a GPIO output channel with no ownership handling. Its constructor
 * passes the slot and channel number to a GpiChannelDomainsBuilder set to the GpioOutput style.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class ActivitySiteDirectoryManager : DanteDeviceIO<GpioOutputWithoutOwnershipParameterId>
    {
        public ActivitySiteDirectoryManager(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, RoutingAssignerArgs.IoStyle.GpioOutput))
        { }

        /// <summary>
        /// One trace source is shared by all instances and returned by the Trace override.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");
        public override SeverityTraceSource Trace { get { return trace; } }
    }
}
