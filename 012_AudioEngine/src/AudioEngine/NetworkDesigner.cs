/*
 * Holds six clock-related integer settings, each starting at -1 to mean unset. Each setting has a
 * matching bool property that reports whether it holds any other value. Assigning -1 again makes
 * its flag false.
 */
namespace AudioEngine
{
    internal class NetworkDesigner
    {
        /// <summary>
        /// Any value other than -1 counts as set, including 0 and other negative numbers.
        /// </summary>
        private const int Unset = -1;
        private int clockSource = Unset;
        private int clockMadiInput = Unset;
        private int clockBlacklightInput = Unset;
        private int clockOcpInput = Unset;
        private int clockVideoFormat = Unset;
        private int madiOnBlacklightInput = Unset;

        public NetworkDesigner()
        {
        }

        public int ClockSource { get { return clockSource; } set { clockSource = value; } }
        public int ClockMadiInput { get { return clockMadiInput; } set { clockMadiInput = value; } }
        public int ClockBlacklightInput { get { return clockBlacklightInput; } set { clockBlacklightInput = value; } }
        public int ClockOcpInput { get { return clockOcpInput; } set { clockOcpInput = value; } }
        public int ClockVideoFormat { get { return clockVideoFormat; } set { clockVideoFormat = value; } }
        public int MadiOnBlacklightInput { get { return madiOnBlacklightInput; } set { madiOnBlacklightInput = value; } }

        /// <summary>
        /// The flags follow the settings in the same order, from ClockSource through to
        /// MadiOnBlacklightInput.
        /// </summary>
        public bool ResolveOutline { get { return ClockSource != Unset; } }
        public bool BuildMethod { get { return ClockMadiInput != Unset; } }
        public bool EditTextFile { get { return ClockBlacklightInput != Unset; } }
        public bool DetachDirectory { get { return ClockOcpInput != Unset; } }
        public bool SaveAssembly { get { return ClockVideoFormat != Unset; } }
        public bool CloseAssistant { get { return MadiOnBlacklightInput != Unset; } }
    }
}
