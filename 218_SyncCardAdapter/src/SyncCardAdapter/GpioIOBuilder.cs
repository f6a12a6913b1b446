using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace SyncCardAdapter
{
    /// <summary>
    /// Factory method for the NetIO and RouteIO domains.
    /// </summary>
    internal class GpioIOBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// Public constructor.
        /// </summary>
        public GpioIOBuilder()
        {
        }

        /// <summary>
        /// Constant value used for priority and max line count.
        /// </summary>
        public const int PriorityAndMaxLineCount = int.MaxValue;

        /// <summary>
        /// Creates the IO set using the specified io family profile.
        /// </summary>
        /// <param name="ioFamilyProfile">The io family profile.</param>
        /// <returns>Returns an array of device IOs.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // Runs first, so an unsupported I/O style throws before anything is built.
            int lineCount = GetLineCount(ioFamilyProfile);

            var deviceIO = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle,
                                           "1", Signals.GpiOutput, PriorityAndMaxLineCount);

            // Lines are numbered from 1, e.g. 12 lines give components 1 to 12 named "1" to "12";
            // invariant culture keeps those names free of locale digits.
            var deviceComp = Enumerable.Range(1, lineCount)
                                            .Select(lineNum => new Component(deviceIO,
                                                (ushort)lineNum,
                                                lineNum.ToString(CultureInfo.InvariantCulture),
                                                Signals.GpiOutput, PriorityAndMaxLineCount))
                                            .ToArray();

            return new[]
                {
                    new DeviceIO(deviceIO, deviceComp)
                };
        }

        /// <summary>
        /// Attempts to determine the current I/O style and returns the appropriate
        /// number of lines for that I/O style.
        /// </summary>
        /// <param name="ioFamilyProfile">The io family profile.</param>
        /// <returns>The number of lines for the I/O style.</returns>
        static private int GetLineCount(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.Analog:
                    // Both supported styles have 12 lines, the same as LineCount in the GPI and
                    // GPO drivers.
                    return 12;
                case RoutingAssignerArgs.IoStyle.Digital:
                    return 12;
                default:
                    // Any other style is a configuration error, and BuildDeviceIO gets no IO set
                    // for it.
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }
    }
}
