/*
 * Models one general purpose input. It is built from a GPI channel-domain builder in input style
 * for the given slot and index, and has its own trace source and parameter-name prefix.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

// ReSharper disable ArrangeAccessorOwnerBody

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Defines the general purpose input capabilities.
    /// </summary>
    internal sealed class EmulatorStackActivityQueue : DanteDeviceIO
    {
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;

        /// <summary>
        /// The slot assertion runs in the constructor body, after the base constructor has already
        /// received the domains builder made from that slot.
        /// </summary>
        public EmulatorStackActivityQueue(Slot slot, int index) 
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input)) 
            => PriroraAssert.Assert(slot != null);

        /// <summary>
        /// Static, so every input instance writes to the same trace source name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "DanteStageBox.Driver.GpiInput");

        protected override string ParameterNamePrefix => "DanteStageBox.GpioInput.";
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }


        public override SeverityTraceSource Trace => trace;
    }
}
