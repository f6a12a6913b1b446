using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;

namespace Blacklight
{
    /// <summary>
    /// Declares an abstract source of configured device types per port.
    /// </summary>
    abstract class FunctionCollection:ISpecifiesConfiguredDeviceTypes
    {
        /// <summary>
        /// Provides notification that one or more port device types changed.
        /// </summary>
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        protected FunctionCollection()
        {
        }

        /// <summary>
        /// Always throws; derived classes must supply their own source of device types per port.
        /// </summary>
        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
