using PRIRORA.CmdInterp;
using System;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines a device argument event
    /// </summary>
    public class ImageType : EventArgs
    {
        /// <summary>
        /// Event data carried by UncheckMenu in VectorDictionary; SettingsIndex is overwritten
        /// there from the device's Index.
        /// </summary>
        private int deviceIndex;

        /// <summary>
        /// Get/set device index
        /// </summary>
        public int DeviceIndex
        {
            get { return deviceIndex; }
            set { deviceIndex = value; }
        }

        private object settings;

        /// <summary>
        /// Get/set settings associated with <see cref="DeviceIndex"/>
        /// </summary>
        public object Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        private int settingsIndex;

        /// <summary>
        /// Get/set index of this settings object
        /// </summary>
        public int SettingsIndex
        {
            get { return settingsIndex; }
            set { settingsIndex = value; }
        }
    }
}
