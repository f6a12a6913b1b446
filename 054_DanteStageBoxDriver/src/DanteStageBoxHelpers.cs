/*
 * Builders and a factory base for the stage box driver. One builder wraps an event id and slot
 * into a diagnostic event. Three others turn an IO family profile or a slot into channel objects.
 * The two that take a profile switch on its IO style: they build channels for transmit, build none
 * or a counted set for transmit monitoring, and throw for receive monitoring or any other style. A
 * generic factory reports a fixed classification and the type T, and creates drivers through a
 * subclass hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class StreamInvokerSymbolSite : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }

    /***
     * Helps to build transmitter channels.
     */
    internal sealed class ReferenceScopeSymbolSite : AudioDeviceIOBuilder
    {
        private readonly DanteChannelRanges channelRanges;
        public ReferenceScopeSymbolSite(DanteChannelRanges ranges)
        {
            channelRanges = ranges;
        }
        /// <summary>
        /// Transmit channels come from SelectionInvokerSymbolSite, built from the slot, 1, the
        /// inherited InputCount and the ranges given at construction. Transmit monitoring yields an
        /// empty array, receive monitoring throws ArgumentException, and any other style throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.RxMonitoring:
                    throw new ArgumentException();
                case IoStyle.Tx:
                    return SelectionInvokerSymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount, channelRanges).ToArray<DeviceIO>();
                case IoStyle.TxMonitoring:
                    return new DeviceIO[0];
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Input channels are built as WindowStackSymbolSite objects from the slot, 1 and InputCount,
    /// and outputs as RegistryHelperSymbolSite objects from the slot and OutputCount.
    /// WindowStackSymbolSite entries are the ones the gain programme in DeviceContextSymbolSite
    /// drives.
    /// </summary>
    internal sealed class DialogAttributeSymbolSite : AudioDeviceIOBuilder<WindowStackSymbolSite, RegistryHelperSymbolSite>
    {
        protected override IEnumerable<WindowStackSymbolSite> BuildInputChannels(Slot slot)
        {
            return WindowStackSymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount);
        }
        protected override IEnumerable<RegistryHelperSymbolSite> BuildOutputChannels(Slot slot)
        {
            return RegistryHelperSymbolSite.LoadBuilderAndSaveStream(slot, OutputCount);
        }
    }

    internal sealed class PackageInfoSymbolSite : DeviceIOBuilder
    {
        private ushort inputCount;
        private ushort outputCount;
        public ushort InputCount
        {
            get => inputCount;
            set => inputCount = value;
        }
        public ushort OutputCount
        {
            get => outputCount;
            set => outputCount = value;
        }
        /// <summary>
        /// Channel numbers start at 1, so with InputCount 4, transmit yields ProcessTreeSymbolSite
        /// channels 1, 2, 3 and 4, and a count of 0 gives an empty array. Transmit monitoring
        /// builds ActionSetSymbolSite channels the same way from OutputCount.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.RxMonitoring:
                    throw new ArgumentException();
                case IoStyle.Tx:
                    return
                        Enumerable.Range(1, InputCount).Select(j => new ProcessTreeSymbolSite(ioFamilyProfile.Slot, j))
                            .ToArray<DeviceIO>();
                case IoStyle.TxMonitoring:
                    return
                        Enumerable.Range(1, OutputCount).Select(j => new ActionSetSymbolSite(ioFamilyProfile.Slot, j)).ToArray<DeviceIO>()
                        ;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    internal abstract class ConnectionLayoutSymbolSite<T> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected ConnectionLayoutSymbolSite(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public sealed override DanteDeviceClassification DeviceClassification => classification;

        public sealed override Type DeviceType => typeof (T);

        /// <summary>
        /// The host and index are packed into construction args and handed to the subclass's
        /// ChangeMemory, which supplies the concrete driver.
        /// </summary>
        protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return ChangeMemory(new DeviceDriverConstructionArgs(host, indexOnHost));
        }

        protected abstract DeviceDriverBase ChangeMemory(DeviceDriverConstructionArgs args);
    }
}
