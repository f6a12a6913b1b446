/*
 * Mutable event arguments bundling a device index, a settings object and a settings index. Every
 * property has a public setter with no validation, and the defaults are 0, null and 0.
 */
using System;

namespace PRIRORA.IODevice
{
    public class StoreServiceServerLayout : EventArgs
    {
        private int deviceIndex;
        /// <summary>
        /// Typed as object, so receivers must cast it to the settings type they expect.
        /// </summary>
        private object settings;
        private int settingsIndex;

        public StoreServiceServerLayout()
        {
        }

        public int DeviceIndex
        {
            get
            {
                return this.deviceIndex;
            }
            set
            {
                this.deviceIndex = value;
            }
        }

        public object Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;
            }
        }

        public int SettingsIndex
        {
            get
            {
                return this.settingsIndex;
            }
            set
            {
                this.settingsIndex = value;
            }
        }
    }
}
