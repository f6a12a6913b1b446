/*
 * Builds the device I/O description for a GPIO slot: one Io for the profile's slot and I/O style,
 * holding one Component per GPIO. Input and output styles both give 12 components, and any other
 * style throws InvalidOperationException. Every Io and Component carries Signals.Gpio and
 * MaxConnections, which is int.MaxValue.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Globalization;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCardAdapter
{
    internal class GpioDeviceIOBuilder : DeviceIOBuilder
    {
        public const int MaxConnections = 2147483647;

        public GpioDeviceIOBuilder()
        {
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var gpioCount = GetGpioCount(ioFamilyProfile);

            // The Io is numbered 1 and named "1"; invariant-culture formatting keeps its name the
            // same under any current culture.
            var io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, ((ushort)1).ToString(CultureInfo.InvariantCulture), Signals.Gpio, MaxConnections);
            {
                // Range(1, 12) yields 1 to 12, so the components have ushort numbers 1 to 12 and
                // the names "1" to "12".
                var components = Enumerable.Range(1, gpioCount)
                    .Select(i => new Component(io, (ushort)i, i.ToString(CultureInfo.InvariantCulture), Signals.Gpio, MaxConnections))
                    .ToArray();
                return new[]
                {
                    new DeviceIO(io, components)
                };
            }
        }

        private static int GetGpioCount(IoFamilyProfile profile)
        {
            switch (profile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.Input:
                    return 12;
                case RoutingAssignerArgs.IoStyle.Output:
                    return 12;
                default:
                    throw new System.InvalidOperationException("Invalid I/O style");
            }
        }
    }
}
