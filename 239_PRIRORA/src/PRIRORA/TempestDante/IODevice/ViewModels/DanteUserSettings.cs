using System.Collections.Generic;
using System.Windows;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Sorter;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// Persisted user preferences; any property may be missing from an older file, so
    /// DanteUserSettingsUtils fills in null collections after reading.
    /// </summary>
    public sealed class DanteUserSettings : FileSerializableObject<DanteUserSettings>
    {
        public BaseSorterUserSettings BaseSorterUserSettings { get; set; }

        // This contains the option to hide a specific type of device
        public Dictionary<DeviceType, bool> HideDeviceTypeCfg { get; set; }

        // This contains the option to hide a specific device
        public Dictionary<string, bool> HideDeviceInViewCfg { get; set; }

        public WindowState MainWindowState { get; set; }

        public Size MainWindowSize { get; set; }

        public double MainWindowTop { get; set; }

        public double MainWindowLeft { get; set; }
    }
}
