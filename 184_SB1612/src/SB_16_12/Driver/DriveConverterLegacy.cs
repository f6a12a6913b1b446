/*
 * Defines the concrete builders a driver uses to create its I/O objects. The audio builders create
 * input and output channel lists; the source builders create one object per slot and number; the
 * diagnostic builder creates events by id. The generic factory base ties a fixed Dante
 * classification to the device type given as its type argument. Each builder is created with no
 * arguments; in the shown code its Count is set after construction, then it is handed to the
 * driver's build-and-attach step.
 */
using System;
using System.Collections.Generic;

using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class NodeLoaderDriveConverter : AudioDeviceIOBuilder<PaneLayoutDriveConverter, DockingPaneQueueDriveConverter>
    {
        public NodeLoaderDriveConverter()
        { }
        protected override IEnumerable<PaneLayoutDriveConverter> BuildInputChannels(Slot slot)
        {
            // The channel helpers receive 1 as the first argument and the base builder's count as
            // the last, the same pattern used by every audio builder in this file.
            return PaneLayoutDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
        }
        protected override IEnumerable<DockingPaneQueueDriveConverter> BuildOutputChannels(Slot slot)
        {
            return DockingPaneQueueDriveConverter.CheckBookmarkAndAddCommand(slot, 1, OutputCount);
        }
    }

    internal sealed class ActionContextDriveConverter : AudioDeviceIOBuilder<PartitionTypeDriveConverter, DockingPaneQueueDriveConverter>
    {
        public ActionContextDriveConverter()
        { }
        protected override IEnumerable<PartitionTypeDriveConverter> BuildInputChannels(Slot slot)
        {
            return PartitionTypeDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
        }
        protected override IEnumerable<DockingPaneQueueDriveConverter> BuildOutputChannels(Slot slot)
        {
            return DockingPaneQueueDriveConverter.CheckBookmarkAndAddCommand(slot, 1, OutputCount);
        }
    }

    internal sealed class ControlLoaderDriveConverter : SourceDeviceIOBuilder<PRIRORA.SB_16_12.Driver.ChannelSwitchInput>
    {
        public ControlLoaderDriveConverter()
        { }
        /// <summary>
        /// Each switch input is built from the slot and number passed in by SourceDeviceIOBuilder;
        /// this builder keeps no state of its own.
        /// </summary>
        protected override PRIRORA.SB_16_12.Driver.ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new PRIRORA.SB_16_12.Driver.ChannelSwitchInput(slot, number);
        }
    }

    internal sealed class EditorCollectionDriveConverter : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        public EditorCollectionDriveConverter()
        { }
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Only number 2 gets the SRC variant; any other number, including 1, yields a plain
            // DanteModule, so a Count below 2 in a numbering that starts at 1 would produce no SRC
            // module.
            if (number == 2)
            {
                return new PRIRORA.SB_16_12.Driver.DanteModuleWithSrc(slot, number);
            }
            return new PRIRORA.SB_16_12.Driver.DanteModule(slot, number);
        }
    }

    internal sealed class ClientInvokerDriveConverter : AudioDeviceIOBuilder<ControlEventArgsDriveConverter, AspectEventArgsDriveConverter>
    {
        public ClientInvokerDriveConverter()
        { }
        protected override IEnumerable<ControlEventArgsDriveConverter> BuildInputChannels(Slot slot)
        {
            return ControlEventArgsDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
        }
        protected override IEnumerable<AspectEventArgsDriveConverter> BuildOutputChannels(Slot slot)
        {
            return AspectEventArgsDriveConverter.CheckBookmarkAndAddCommand(slot, 1, OutputCount);
        }
    }

    internal sealed class MenuAttributeDriveConverter : DiagnosticEventsBuilder<PRIRORA.SB_16_12.Driver.DiagnosticEvent>
    {
        public MenuAttributeDriveConverter()
        { }
        /// <summary>
        /// The event id and slot are passed to the DiagnosticEvent constructor in that order,
        /// swapping the order of the BuildOne parameters.
        /// </summary>
        protected override PRIRORA.SB_16_12.Driver.DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new PRIRORA.SB_16_12.Driver.DiagnosticEvent(eventId, slot);
        }
    }

    /// <summary>
    /// The classification is fixed by the subclass constructor and never changes; DeviceType
    /// reports typeof(TDevice), so the type argument alone decides which device type the factory
    /// reports.
    /// </summary>
    internal abstract class ActivatorStreamDriveConverter<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected ActivatorStreamDriveConverter(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType => typeof(TDevice);
    }
}
