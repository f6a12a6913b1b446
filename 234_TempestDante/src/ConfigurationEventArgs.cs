/*
 * Event data pairing an integer configuration ID with a DanteDeviceDriver; the constructor sets
 * both once, and get-only properties expose them so handlers cannot change them.
 */
using System;

namespace PRIRORA.TempestDante.
  IODevice.OfflineSetup.Implementation
{
    public class ConfigurationEventArgs : EventArgs
    {
        private readonly int configUId;
        private readonly DanteDeviceDriver device;

        public ConfigurationEventArgs(
          int configUId, DanteDeviceDriver device)
        {
            this.configUId = configUId;
            // A null device is accepted and later returned as is by Device.
            this.device = device;
        }

        public int ConfigUId
        {
            get
            {
                return this.configUId;
            }
        }

        public DanteDeviceDriver Device
        {
            get
            {
                return this.device;
            }
        }
    }
}
