using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.OscControl.Assigner.DbSoundscape
{
    /// <summary>
    /// Provides a singleton for OSC events, including for when an DB Soundscape device is available for communication.
    /// </summary>
    public class DbSoundscapeInstanceManager : Singleton<DbSoundscapeInstanceManager>
    {
        #region Constructor

        public DbSoundscapeInstanceManager()
        {
        }

        #endregion

        #region DbSoundscape Device

        /// <summary>
        /// Event for when a DB Soundscape device is registered / becomes available.
        /// </summary>
        public event EventHandler DbSoundscapeDeviceAdded;
        
        /// <summary>
        /// DB Soundscape device reference.
        /// </summary>
        public TranslatingOscDevice DbSoundscapeDevice
        {
            // Null until a device is registered. After that, each later registration replaces it,
            // so only the most recent device is held.
            get;
            private set;
        }

        /// <summary>
        /// Internal method to handle when a DB Soundscape device is registered.
        /// </summary>
        /// <param name="device">the DB Soundscape device.</param>
        internal void HandleDbSoundscapeDeviceRegistered(TranslatingOscDevice device)
        {
            // A null device is ignored: the held reference stays as it was and no event is raised.
            if (device == null)
            {
                return;
            }

            DbSoundscapeDevice = device;
            // Raised after the property is set, so handlers can read DbSoundscapeDevice and get
            // the new device.
            DbSoundscapeDeviceAdded?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
