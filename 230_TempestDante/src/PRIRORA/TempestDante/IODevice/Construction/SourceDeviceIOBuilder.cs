/*
 * Builds numbered device IOs for source-style IO families only, and subclasses supply each IO
 * through BuildOne.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public abstract class SourceDeviceIOBuilder<TDeviceIO> : DeviceIOBuilder
        where TDeviceIO : DeviceIO
    {
        /// <inheritdoc cref="DeviceIOBuilder.BuildDeviceIO"/>
        public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            DeviceIO[] result;
            // For a Source profile the numbers run from 1 to Count, so Count 3 calls BuildOne with
            // 1, 2 and 3. Any other style, or a Count of 0, gives an empty array.
            if (ioFamilyProfile.IoStyle == IoStyle.Source)
            {
                result = Enumerable.Range(1, Count).Select(number => BuildOne(ioFamilyProfile.Slot, number)).Cast<DeviceIO>().ToArray();
            }
            else
            {
                result = new DeviceIO[0];
            }

            return result;
        }

        protected abstract TDeviceIO BuildOne(Slot slot, int number);

        /// <summary>
        /// return how many channels in the IO
        /// </summary>
        public ushort Count { get; set; }
    }
}
