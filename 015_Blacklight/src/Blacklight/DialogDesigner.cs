using System;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    /// <summary>
    /// Base class for defining the Blacklight device type configuration of an environment.
    /// </summary>
    internal abstract class DialogDesigner : ISpecifiesConfiguredDeviceTypes
    {
        /// <summary>Fired when the device type for a port changes.</summary>
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        /// <summary>Device <see cref="BlacklightDeviceType"/> by port number.</summary>
        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            // Reading the map through the interface always throws, since this base provides no
            // per-port device types.
            get { throw new NotSupportedException(); }
        }
    }
}
