namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// Edits the selected cue's trigger time as hours, minutes, seconds and frames at the received
    /// timecode rate, arms it and makes it fire once; the received timecode can be captured.
    /// </summary>
    public class TriggerTimeViewModel : CueDetailsPanelViewModel
    {
        private readonly IUpdatesCueTriggerTime m_cueTriggerUpdater;
        private int? m_currentCueUniqueId;

        public TriggerTimeViewModel(IReportsCueListSelected cueSelectedReporter, IUpdatesCueTriggerTime cueTriggerUpdater)
            : base(cueSelectedReporter)
        {
            m_cueTriggerUpdater = cueTriggerUpdater;

            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "TriggerTimeSelected", (Selected = new LedSwitchAssignerControlViewModel()) }
            };

            AddChildren(Timecode = new CurrentTimecodeViewModel());

            Hours = new NumberInRangePropertyViewModel(0, 23) { Wrap = true };
            Minutes = new NumberInRangePropertyViewModel(0, 59) { Wrap = true };
            Seconds = new NumberInRangePropertyViewModel(0, 59) { Wrap = true };
            Frames = new NumberInRangePropertyViewModel(0,
                SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate().FrameRate - 1) { Wrap = true };

            SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.ValueChanged += CurrentReceivedTimecodeFrameRate_OnValueChanged;
        }

        public LedSwitchAssignerControlViewModel Selected { get; private set; }

        public CurrentTimecodeViewModel Timecode { get; private set; }

        public NumberInRangePropertyViewModel Hours { get; private set; }
        public NumberInRangePropertyViewModel Minutes { get; private set; }
        public NumberInRangePropertyViewModel Seconds { get; private set; }
        public NumberInRangePropertyViewModel Frames { get; private set; }

        /// <summary>The selected cue's trigger time is armed; false when it has none.</summary>
        public bool IsArmed => m_cueSelectedReporter.SelectedCue?.TriggerTime?.Armed ?? false;

        /// <summary>The selected cue's trigger time fires once; false when it has none.</summary>
        public bool IsOneShot => m_cueSelectedReporter.SelectedCue?.TriggerTime?.OneShot ?? false;

        /// <summary>Sets the time of the fields as the selected cue's trigger time, keeping its arm and one shot.</summary>
        public void Apply()
        {
            var timecode = new Timecode(
                SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate(),
                (byte)Hours.Value, (byte)Minutes.Value, (byte)Seconds.Value, (byte)Frames.Value);
            m_cueTriggerUpdater.SetTriggerTime(new TimecodeInputActionEventArgs(timecode, IsArmed, IsOneShot));
        }

        public void ToggleArm()
        {
            m_cueTriggerUpdater.SetTriggerTimeEnable(!IsArmed);
        }

        public void ToggleOneShot()
        {
            m_cueTriggerUpdater.SetTriggerTimeOneShot(!IsOneShot);
        }

        public void ClearTime()
        {
            Hours.Value = 0;
            Minutes.Value = 0;
            Seconds.Value = 0;
            Frames.Value = 0;
        }

        /// <summary>Builds the received timecode's control ("TriggerTimer.CurrentTimecode", the screen's group).</summary>
        public override void Load()
        {
            base.Load();

            using (var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1, Index = 0 })
            using (var timerScope = scope.Extend("TriggerTimer."))
            {
                timerScope.BuildAssignerControl(Timecode, "CurrentTimecode");
            }
        }

        /// <summary>
        /// The fields are reloaded only when a different cue is picked, so reselecting the same cue
        /// keeps unapplied edits; the arm and one shot follow every change.
        /// </summary>
        protected override void CueSelected_OnCueChanged(object sender, System.EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(IsArmed));
            OnPropertyChanged(nameof(IsOneShot));

            var selectedCue = m_cueSelectedReporter.SelectedCue;
            if (selectedCue == null)
            {
                m_currentCueUniqueId = null;
                ClearTime();
                return;
            }

            if (m_currentCueUniqueId != selectedCue.UniqueId)
            {
                m_currentCueUniqueId = selectedCue.UniqueId;

                var triggerTime = selectedCue.TriggerTime?.Timecode;
                if (triggerTime == null)
                {
                    ClearTime();
                }
                else
                {
                    var time = new TimeFromTimecode(
                        SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate(),
                        triggerTime);
                    Hours.Value = time.Hours;
                    Minutes.Value = time.Minutes;
                    Seconds.Value = time.Seconds;
                    Frames.Value = time.Frames;
                }
            }
        }

        private void CurrentReceivedTimecodeFrameRate_OnValueChanged(object sender, System.EventArgs eventArgs)
        {
            Frames.MaxValue = SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate().FrameRate - 1;
        }
    }
}
