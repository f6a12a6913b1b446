/*
 * Immutable event data pairing a device name with its NodeNetworkStatus, both fixed in the
 * constructor; ToString renders them as DeviceStatus[name][status].
 */
using System;

namespace PRIRORA.DanteDotNet.Browsing
{
    public class DeviceStatusEventArgs : EventArgs
    {
        #region Fields

        private readonly string deviceName;

        private readonly NodeNetworkStatus status;

        #endregion Fields

        /// <summary>
        /// No argument is checked, so a null name is stored and prints as empty brackets in
        /// ToString.
        /// </summary>
        public DeviceStatusEventArgs(string deviceName, NodeNetworkStatus status)
        {
            this.deviceName = deviceName;
            this.status = status;
        }

        #region Properties

        public string DeviceName => deviceName;

        public NodeNetworkStatus Status => status;

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            return $"DeviceStatus[{DeviceName}][{Status}]";
        }
        #endregion Methods
    }
}
