/*
 * Event arguments carrying a device index, a settings object and a settings index. All three are
 * plain read-write properties without checks, so any value, null settings included, passes
 * through.
 */
using System;

namespace PRIRORA.IODevice
{
    public class FormEditor : EventArgs
    {
        private Int32 _deviceIndex;
        public int DeviceIndex
        {
            get { return _deviceIndex; }
            set { _deviceIndex = value; }
        }

        private Object _settings;

        public Object Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        private Int32 _settingsIndex;
        public int SettingsIndex
        {
            get { return _settingsIndex; }
            set { _settingsIndex = value; }
        }
    }
}
