/*
 * Builds the GPI device IO for one card slot: a single Io entity plus a set of numbered GPI
 * components, all at maximum capacity. GetNumberOfComponents picks the component count from the
 * profile's I/O style. Only two styles are accepted, and both give twelve.
 */
using System;
using System.Linq;
using System.Globalization;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SyncCardInterface;

namespace SyncCardAdapter
{
    class GpioDeviceIOBuilder : DeviceIOBuilder
    {
        public const int DefaultCapacity = Int32.MaxValue;

        public GpioDeviceIOBuilder()
        { }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var numberOfComponents = GetNumberOfComponents(ioFamilyProfile);

            // The literal 2147483647 equals Int32.MaxValue, the same value as DefaultCapacity,
            // used here for both the Io and its components.
            var ioEntity = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1",
                Signals.GPI, 2147483647);

            // Components are numbered from 1, and each number is used both as the ushort id and as
            // its invariant-culture name, so twelve components get ids and names "1" through "12".
            var components = Enumerable.Range(1, numberOfComponents).Select(number => new Component(ioEntity, (ushort)number,
                number.ToString(CultureInfo.InvariantCulture), Signals.GPI, 2147483647)).ToArray();

            var d = new DeviceIO(ioEntity, components);

            return new[] { d };
        }

        static int GetNumberOfComponents(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.SDI:
                    return 12;
                case IoStyle.TimecodeAndVideo:
                    return 12;
                default:
                    // Any other style throws before an Io is created, so BuildDeviceIO produces
                    // nothing for it.
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }
    }
}
