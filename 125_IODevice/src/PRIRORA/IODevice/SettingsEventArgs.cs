/*
 * Mutable event data whose device index, settings index and untyped settings object are all set
 * after construction. They default to 0, 0 and null.
 */
using System;

namespace PRIRORA.IODevice
{
    public class SettingsEventArgs : EventArgs
    {
        private int deviceIndex;
        private object settings;
        private int settingsIndex;

        public SettingsEventArgs()
        {
        }

        public int DeviceIndex
        {
            get => deviceIndex;
            set => deviceIndex = value;
        }

        public object Settings
        {
            get => settings;
            set => settings = value;
        }

        public int SettingsIndex
        {
            get => settingsIndex;
            set => settingsIndex = value;
        }
    }
}
