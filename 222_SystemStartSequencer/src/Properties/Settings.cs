namespace PRIRORA.SystemStartSequencerLib.Properties
{
    using System.Configuration;

    /// <summary>
    /// The sequencer's application settings. No file holds them: written from their callers,
    /// which read the ping timeout. Its default, 30000 ms, is the value the callers' comments
    /// give; the program's .config file can set another.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The longest time in milliseconds between two pings (or two GUI pings) of a managed
        /// application before it counts as unresponsive.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("30000")]
        public int PingTimeoutMS
        {
            get { return (int)this["PingTimeoutMS"]; }
        }
    }
}
