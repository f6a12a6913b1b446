/*
 * Process-wide holder of the Dante user settings. The private constructor runs once for Instance
 * and reads the config file through the file manager singleton. If the read fails it logs a
 * warning and uses defaults, and it replaces null collections with empty ones. All setters change
 * only the in-memory object, so nothing reaches disk until
 * WriteDanteDeviceUserSettingsToConfigurationFile is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Sorter;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public sealed class DanteUserSettingsUtils : BaseSorterUtils
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteUserSettingsUtils");

        private static readonly DanteUserSettingsUtils instance = new DanteUserSettingsUtils();
        private readonly DanteUserSettingsFileManager fileManager = DanteUserSettingsFileManager.Instance;
        private readonly DanteUserSettings userSettings;
        /// <summary>
        /// The minimum dimensions double as the default window size, 1305 wide by 768 high.
        /// </summary>
        public const double MainWindowMinHeight = 768d;
        public const double MainWindowMinWidth = 1305d;
        public const double MainWindowDefaultLeft = 100d;
        public const double MainWindowDefaultTop = 100d;
        public const WindowState MainWindowDefaultState = WindowState.Normal;

        private DanteUserSettingsUtils()
        {
            try
            {
                // If the read throws, userSettings stays null and the defaults branch below fills
                // it.
                userSettings = this.fileManager.ReadFromConfigFile();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "DanteUserSettingsUtils: Failed to read from config file with {0}", ex);
            }

            if (userSettings == null)
            {
                userSettings = new DanteUserSettings
                {
                    BaseSorterUserSettings = new BaseSorterUserSettings()
                  , HideDeviceTypeCfg = new Dictionary<DeviceType, bool>()
                  , HideDeviceInViewCfg = new Dictionary<string, bool>()
                  , MainWindowState = WindowState.Normal
                  , MainWindowSize = new Size { Width = MainWindowMinWidth, Height = MainWindowMinHeight }
                  , MainWindowLeft = MainWindowDefaultLeft
                  , MainWindowTop = MainWindowDefaultTop
                };
            }
            else
            {
                // A file read successfully may still carry null collections. Each one becomes
                // empty so later lookups and upserts need no null checks. Window state, size and
                // position are used as read.
                if (userSettings.HideDeviceInViewCfg == null)
                {
                    userSettings.HideDeviceInViewCfg = new Dictionary<string, bool>();
                }

                if (userSettings.HideDeviceTypeCfg == null)
                {
                    userSettings.HideDeviceTypeCfg = new Dictionary<DeviceType, bool>();
                }

                if (userSettings.BaseSorterUserSettings == null)
                {
                    userSettings.BaseSorterUserSettings = new BaseSorterUserSettings();
                }
            }

            // Hands the loaded or default sorter settings to the base class.
            this.BaseSorterUserSettings = this.userSettings.BaseSorterUserSettings;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers become part of what the next
        /// write saves.
        /// </summary>
        public Dictionary<DeviceType, bool> HideDeviceTypeCfg => userSettings.HideDeviceTypeCfg;

        public Dictionary<string, bool> HideDeviceInViewCfg => userSettings.HideDeviceInViewCfg;

        public WindowState MainWindowState => userSettings.MainWindowState;

        public Size MainWindowSize => userSettings.MainWindowSize;

        public double MainWindowTop => userSettings.MainWindowTop;

        public double MainWindowLeft => userSettings.MainWindowLeft;

        public static DanteUserSettingsUtils Instance => instance;

        /// <summary>
        /// Writes newUserSettings when given and the held settings otherwise. Passing
        /// newUserSettings does not replace the held settings. The return value is the file
        /// manager's result.
        /// </summary>
        public bool WriteDanteDeviceUserSettingsToConfigurationFile(string filePath = null, DanteUserSettings newUserSettings = null)
        {
            var value = newUserSettings ?? userSettings;

            return fileManager.WriteToConfigFile(value);
        }

        /// <summary>
        /// Insert or overwrite: a new device id is added, and an existing one has its flag
        /// replaced. A null id makes the Dictionary throw ArgumentNullException.
        /// </summary>
        public void SetHideInViewUserProperty(string deviceId, bool isDeviceHidden)
        {
            if (!this.userSettings.HideDeviceInViewCfg.ContainsKey(deviceId))
            {
                this.userSettings.HideDeviceInViewCfg.Add(deviceId, isDeviceHidden);
                return;
            }

            this.userSettings.HideDeviceInViewCfg[deviceId] = isDeviceHidden;
        }

        public void RemoveHideInViewUserProperty(string deviceId)
        {
            // Removing an id that is absent does nothing.
            this.userSettings.HideDeviceInViewCfg.Remove(deviceId);
        }

        /// <summary>
        /// Same insert-or-overwrite rule as SetHideInViewUserProperty, keyed by device type.
        /// </summary>
        public void SetHideDeviceTypeUserProperty(DeviceType deviceType, bool property)
        {
            if (!this.userSettings.HideDeviceTypeCfg.ContainsKey(deviceType))
            {
                userSettings.HideDeviceTypeCfg.Add(deviceType, property);
                return;
            }

            this.userSettings.HideDeviceTypeCfg[deviceType] = property;
        }

        public void SetMainWindowSizeProperty(Size windowSize)
        {
            userSettings.MainWindowSize = windowSize;
        }

        public void SetMainWindowLocationProperties(double mainWindowTop, double mainWindowLeft)
        {
            userSettings.MainWindowTop = mainWindowTop;
            userSettings.MainWindowLeft = mainWindowLeft;
        }

        public void SetMainWindowStateProperty(WindowState windowstate)
        {
            userSettings.MainWindowState = windowstate;
        }
    }
}
