namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// The received timecode ("CurrentTimecode"), which the trigger time panel can capture.
    /// </summary>
    public class CurrentTimecodeViewModel : AssignerControlViewModel
    {
        private TimeFromTimecode m_timecodeValue;

        /// <summary>Null until the first timecode arrives.</summary>
        public TimeFromTimecode TimecodeValue
        {
            get { return m_timecodeValue; }
            private set
            {
                m_timecodeValue = value;
                OnPropertyChanged(nameof(TimecodeValue));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var timecode = valueEventArgs as TimecodeValueEventArgs;
            if (timecode != null)
            {
                UpdateUI(() => TimecodeValue = timecode.Timecode);
            }
        }
    }
}
