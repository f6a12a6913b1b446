/*
 * Creates the GPIO channel objects for one slot: four GpiInput objects when the profile's style is
 * input, or four GpiOutput objects when it is output.
 */
using System;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace MadiBridge.Driver
{
    /// <summary>
    /// GpiChannelsBuilder
    /// </summary>
    internal sealed class GpiChannelsBuilder : DeviceIOBuilder
    {
        public GpiChannelsBuilder()
        {
        }

        public override DeviceIO[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
        {
            switch ( ioFamilyProfile.IoStyle )
            {
                case IoStyle.None:
                    // A profile with no IO style has no channels to build and is rejected; any
                    // value outside the three handled styles throws out of range.
                    throw new ArgumentException();

                case IoStyle.Input:
                    // GPI numbers run from 1 to 4, not 0 to 3, and each channel gets the profile's
                    // slot.
                    return Enumerable.Range( 1, 4 ).Select( gpiNumber => new GpiInput( ioFamilyProfile.Slot, gpiNumber ) ).ToArray();

                case IoStyle.Output:
                    return Enumerable.Range( 1, 4 ).Select( gpiNumber => new GpiOutput( ioFamilyProfile.Slot, gpiNumber ) ).ToArray();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
