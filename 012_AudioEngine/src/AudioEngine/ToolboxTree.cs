/*
 * Holds six clock-related integer settings that all start at -1. Six boolean properties each
 * report whether one setting now holds any value other than -1.
 */
namespace AudioEngine
{
    internal class ToolboxTree
    {
        /// <summary>
        /// -1 is the sentinel for "not set". Writing -1 back makes the matching flag false again,
        /// while any other value, even another negative one, counts as set.
        /// </summary>
        private const int UnknownStateVal = -1;

        private int clockSource = UnknownStateVal;
        private int clockMadiInput = UnknownStateVal;
        private int clockBlacklightInput = UnknownStateVal;
        private int clockOcpInput = UnknownStateVal;
        private int clockVideoFormat = UnknownStateVal;
        private int madiOnBlacklightInput = UnknownStateVal;

        public ToolboxTree()
        {
        }

        public int ClockSource
        {
            get => this.clockSource;
            set => this.clockSource = value;
        }

        public int ClockMadiInput
        {
            get => this.clockMadiInput;
            set => this.clockMadiInput = value;
        }

        public int ClockBlacklightInput
        {
            get => this.clockBlacklightInput;
            set => this.clockBlacklightInput = value;
        }

        public int ClockOcpInput
        {
            get => this.clockOcpInput;
            set => this.clockOcpInput = value;
        }

        public int ClockVideoFormat
        {
            get => this.clockVideoFormat;
            set => this.clockVideoFormat = value;
        }

        public int MadiOnBlacklightInput
        {
            get => this.madiOnBlacklightInput;
            set => this.madiOnBlacklightInput = value;
        }

        /// <summary>
        /// The flags pair up in order: ChangeCommand with ClockSource, UncheckAssembly with
        /// ClockMadiInput, IncreaseSolution with ClockBlacklightInput, ConnectPane with
        /// ClockOcpInput, ProcessDrive with ClockVideoFormat, and ReduceAction with
        /// MadiOnBlacklightInput.
        /// </summary>
        public bool ChangeCommand => this.ClockSource != ToolboxTree.UnknownStateVal;

        public bool UncheckAssembly => this.ClockMadiInput != UnknownStateVal;

        public bool IncreaseSolution => this.ClockBlacklightInput != UnknownStateVal;

        public bool ConnectPane => this.ClockOcpInput != UnknownStateVal;

        public bool ProcessDrive => this.ClockVideoFormat != UnknownStateVal;

        public bool ReduceAction => this.MadiOnBlacklightInput != UnknownStateVal;
    }
}
