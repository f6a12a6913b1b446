/*
 * Abstract base that implements ISpecifiesConfiguredDeviceTypes explicitly; DeviceTypeByPortNumber
 * is reachable only through the interface and always throws NotSupportedException.
 */
namespace Blacklight
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;

    internal abstract class TreeNodeResolver : ISpecifiesConfiguredDeviceTypes
    {
        protected TreeNodeResolver()
        {
        }

        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
