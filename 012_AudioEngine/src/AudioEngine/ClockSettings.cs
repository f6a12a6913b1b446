/*
 * Holds requested clock settings as plain integers, using -1 to mark an unset value and exposing a
 * matching Has property for each setting.
 */
namespace AudioEngine
{
    class ClockSettings
    {
        /// <summary>
        /// Sentinel for an unset value, so a genuine setting of -1 would read as unset through
        /// every Has property.
        /// </summary>
        private const int NotSet = -1;

        public ClockSettings()
        {
        }

        public int ClockSource { get; set; } = NotSet;
        public int ClockMadiInput { get; set; } = NotSet;
        public int ClockBlacklightInput { get; set; } = NotSet;
        public int ClockOcpInput { get; set; } = NotSet;
        public int ClockVideoFormat { get; set; } = NotSet;
        public int MadiOnBlacklightInput { get; set; } = NotSet;

        public bool HasClockSource => ClockSource != NotSet;
        public bool HasClockMadiInput => ClockMadiInput != NotSet;
        public bool HasClockBlacklightInput => ClockBlacklightInput != NotSet;
        public bool HasClockOcpInput => ClockOcpInput != NotSet;
        public bool HasClockVideoFormat => ClockVideoFormat != NotSet;
        public bool HasMadiOnBlacklightInput => MadiOnBlacklightInput != NotSet;
    }
}
