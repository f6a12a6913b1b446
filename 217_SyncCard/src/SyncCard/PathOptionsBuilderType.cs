/*
 * Builds the device I/O description for one slot: a single GPI Io numbered 1 with one GPI
 * component. Both the Io and the component allow Int32.MaxValue connections, and they are returned
 * as a one-element DeviceIO array.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace SyncCard
{
    internal class PathOptionsBuilderType : DeviceIOBuilder
    {
        public const int MaxConnections = Int32.MaxValue;

        public PathOptionsBuilderType() { }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Io ioGpi = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.Gpi, MaxConnections);

            Component gpiPort = new Component(ioGpi, 1, "1", Signals.Gpi, MaxConnections);

            DeviceIO[] deviceIOs = new DeviceIO[1];

            deviceIOs[0] = new DeviceIO(ioGpi, new Component[] { gpiPort });

            return deviceIOs;
        }
    }
}
