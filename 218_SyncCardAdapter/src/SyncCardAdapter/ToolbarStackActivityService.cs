/*
 * Describes GPO outputs as one Io on the profile's slot that holds several Components. The
 * Component count depends on the IoStyle, and an unsupported style throws before anything is
 * built. RegistryListActivityService uses this builder to create the output side of its device IO.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCardAdapter
{
    class ToolbarStackActivityService : DeviceIOBuilder
    {

        public const int windowInitializedAndlogCount = int.MaxValue;

        public ToolbarStackActivityService()
        {

        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            const ushort inputEntity = 1;

            // The count is read first, so an unsupported style throws before the Io is created.
            var numOfIos = GetComponentCount(ioFamilyProfile);

            // IoStyle has only one output IO, but multiple Components

            var io = new Io(
                ioFamilyProfile.Slot, 
                inputEntity, 
                ioFamilyProfile.IoStyle, 
                "1", 
                Signals.GpoStates, 
                int.MaxValue);

            // Components are numbered from 1; for Style_2, the indexes run 1 to 12 and are named
            // "1" to "12".
            var eventArgs = Enumerable.Range(1, numOfIos)
                .Select(index => new Component(
                    io,
                    (ushort)index,
                    index.ToString(CultureInfo.InvariantCulture),
                    Signals.GpoStates,
                    int.MaxValue))
                .ToArray();

            return new[] { new DeviceIO(io, eventArgs) };
        }

        /// <summary>
        /// Both supported styles give 12 Components; any other IoStyle throws
        /// InvalidOperationException.
        /// </summary>
        private static int GetComponentCount(IoFamilyProfile profile)
        {
            switch (profile.IoStyle)
            {
                case IoStyle.MC_SAMD_Style_2:
                    return 12;
                case IoStyle.MC_SAMD_Style_3:
                    return 12;
                default:
                    throw new InvalidOperationException("Invalid I/O style");
            }

        }
    }
}
