/*
 * Abstract ISpecifiesConfiguredDeviceTypes base that leaves the change event to subclasses.
 * Reading DeviceTypeByPortNumber through the interface always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    internal abstract class ClientTable : ISpecifiesConfiguredDeviceTypes
    {
        /// <summary>
        /// The event that's passed to listeners.
        /// </summary>
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        protected ClientTable()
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
