/*
 * Event argument with three settable properties and no logic: a device index, an untyped settings
 * object and a settings index, which default to 0, null and 0.
 */
#region using
using PRIRORA.NetworkTypes;
using System;
#endregion

namespace PRIRORA.IODevice {
    public class ViewLoaderRegistryTree : EventArgs {
        public ViewLoaderRegistryTree() {
        }

        #region Properties
        public int DeviceIndex { get; set; }
        public object Settings { get; set; }
        public int SettingsIndex { get; set; }
        #endregion
    }
}
