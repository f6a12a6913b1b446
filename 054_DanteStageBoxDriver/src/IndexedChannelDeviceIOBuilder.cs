using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// An IO builder whose input and output sub devices are numbered from one.
    /// </summary>
    internal sealed class IndexedChannelDeviceIOBuilder : PRIRORA.IODevice.DeviceIOBuilder
    {
        /// <summary>
        /// Creates an indexed channel IO builder.
        /// </summary>
        public IndexedChannelDeviceIOBuilder()
        {
        }
        
        /// <summary>
        /// The count of input sub devices.
        /// </summary>
        public ushort InputCount { get; set; }
		
		/// <summary>
		/// The count of output sub devices.
		/// </summary>
		public ushort OutputCount { get; set; }

        /// <summary>
        /// Builds the device IOs for the slot and IO style of a profile.
        /// </summary>
        /// <param name="ioFamilyProfile">The profile to build the device IOs for.</param>
        /// <returns>The device IOs for the profile.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // Channel numbers run from one up to the count with no gaps, so a count of 4 gives
            // channels 1, 2, 3 and 4.
            switch (ioFamilyProfile.IoStyle)
            {
			    case IoStyle.None:
				    // Network-mapped IO is refused because this builder only makes numbered
				    // channels.
				    throw new ArgumentException();
                case IoStyle.Input:
                    // With an InputCount of zero the result is an empty array. The count is a
                    // ushort, so there are never more than 65535 channels.
                    return Enumerable.Range(1, InputCount).Select(channel => new GpiInputDriver(ioFamilyProfile.Slot, channel)).ToArray<DeviceIO>();
                case IoStyle.Output:
                    // Output channels are numbered the same way as inputs, from one up to
                    // OutputCount.
                    return Enumerable.Range(1, OutputCount).Select(channel => new GpiOutputDriver(ioFamilyProfile.Slot, channel)).ToArray<DeviceIO>();
                default:
                    // Any IO style not named above is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
