/*
 * Abstract base that leaves the change event for port-to-device-type configuration to derived
 * classes, while reading DeviceTypeByPortNumber through ISpecifiesConfiguredDeviceTypes always
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Sscp.Result.Redundancy;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal abstract class ConnectionStream : ISpecifiesConfiguredDeviceTypes
    {
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        protected ConnectionStream()
        {
        }

        Dictionary<uint, BlacklightDeviceType> PRIRORA.Blacklight.ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
