/*
 * Builds one audio input I/O object for each channel of a slot, in one of two ways. One factory
 * counts channels from a width and leaves them without a routing channel. The other creates one
 * object for each receive channel and binds it to that channel.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Linq;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.Severity;

    internal sealed class ProcessEditorActivityService : DanteDeviceIO
    {
        private static readonly SeverityTraceSource SourceTrace =
            new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceInput");

        /// <summary>
        /// Private, so instances come only from the two factories.
        /// </summary>
        private ProcessEditorActivityService(
            Slot slot,
            int channelNumberInSlot,
            RxChannel rxChannel = null)
            : base(new DeviceIODomainsBuilder(
                slot,
                channelNumberInSlot,
                1,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input,
                PRIRORA.SolraLor.Signals.Audio,
                1,
                null,
                null))
        {
            // Stays null when the instance comes from the width-based factory.
            this.RoutingChannel = rxChannel;
        }

        /// <summary>
        /// A width of 4 yields channels 1 to 4 and a width of 0 an empty array, while
        /// Enumerable.Range throws on a negative width.
        /// </summary>
        public static ProcessEditorActivityService[] UpdateNodeAndClonePane(Slot slot, int slotWidth) => Enumerable.Range(1, slotWidth).Select(userSlotChannelNumber => new ProcessEditorActivityService(slot, userSlotChannelNumber)).ToArray();

        public static ProcessEditorActivityService[] UpdateNodeAndClonePane(Slot slot, DeviceRxChannels rxChannels)
        {
            // The index from Select starts at 0, so the first receive channel becomes channel 1 in
            // the slot.
            return rxChannels.AllChannels
                .Select((rxChannel, index) => new ProcessEditorActivityService(
                    slot, index + 1, rxChannel))
                .ToArray();
        }

        public override SeverityTraceSource Trace => ProcessEditorActivityService.SourceTrace;
    }
}
