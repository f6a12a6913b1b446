namespace Blacklight
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Base class for types that specify configured Blacklight device types.
    /// </summary>
    internal abstract class ServerTable : ISpecifiesConfiguredDeviceTypes
    {
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            get
            {
                // Reading the table by port number always throws; subclasses expose configured
                // types only through the change event.
                throw new NotSupportedException();
            }
        }
    }

}
