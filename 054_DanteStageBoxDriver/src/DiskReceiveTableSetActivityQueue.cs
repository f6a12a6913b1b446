/*
 * Supplies two builders for a stagebox driver: one creates input channels covering the given Dante
 * channel ranges and no outputs, the other turns an event id and slot into a driver diagnostic
 * event.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ProjectSerializerActivityQueue : AudioDeviceIOBuilder
    {
        /// <summary>
        /// Kept from construction and passed to every input build.
        /// </summary>
        private readonly DanteChannelRanges channelRanges;

        public ProjectSerializerActivityQueue(DanteChannelRanges channelRanges)
        {
            this.channelRanges = channelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Input:
                    // Input channels are numbered from 1 up to the base input count, with the
                    // stored ranges handed through.
                    return GroupInfoActivityQueue.OpenQueueAndFindStore(slot, 1, base.InputCount, channelRanges).ToArray<DeviceIO>();
                case IoStyle.Output:
                    // Outputs are never built; an empty array is returned instead of null.
                    return new DeviceIO[0];
                case IoStyle.None:
                    throw new ArgumentException();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    internal sealed class MethodLayoutActivityQueue : DiagnosticEventsBuilder<PRIRORA.DanteStageBox.Driver.DiagnosticEvent>
    {
        protected override PRIRORA.DanteStageBox.Driver.DiagnosticEvent BuildOne(PRIRORA.WelveZo.EventId eventId, Slot slot)
        {
            return new PRIRORA.DanteStageBox.Driver.DiagnosticEvent(eventId, slot);
        }
    }
}
