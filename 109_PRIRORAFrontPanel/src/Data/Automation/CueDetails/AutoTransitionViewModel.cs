/*
 * Edits the selected cue's automatic transition time as hours, minutes, seconds and frames. On a
 * cue change it splits the cue's stored time into the four fields using the received timecode
 * frame rate. It zeros them when there is no cue or no stored time. Apply packs the fields back
 * into a timecode at the current frame rate and hands it to the updater. The frame field's upper
 * limit follows the received frame rate through its change event.
 */
namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System.Collections.Generic;
    using AssignerLib.FunctionViewer;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.CueAutomation;

    public class AutoTransitionViewModel : SelectablePanelViewModel
    {
        private readonly IUpdatesCueAutoTransition m_cueAutoTransitionUpdater;
        private readonly IReportsCueListSelected m_cueSelectedReporter;
        private int? m_currentCueUniqueId;

        public AutoTransitionViewModel(IReportsCueListSelected cueSelectedReporter, IUpdatesCueAutoTransition cueTransitionUpdater)
        {
            m_cueSelectedReporter = cueSelectedReporter;
            m_cueSelectedReporter.SelectedCueChanged += CueSelected_OnCueChanged;

            m_cueAutoTransitionUpdater = cueTransitionUpdater;

            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "TransitionSelected", (Selected = new LedSwitchAssignerControlViewModel()) }
            };

            Hours = new NumberInRangePropertyViewModel(0, 23)
            {
                Wrap = true
            };

            Minutes = new NumberInRangePropertyViewModel(0, 59)
            {
                Wrap = true
            };

            Seconds = new NumberInRangePropertyViewModel(0, 59)
            {
                Wrap = true
            };

            // The frame field runs from zero to one below the frame rate, for example 0 to 24 at
            // 25 frames per second.
            Frames = new NumberInRangePropertyViewModel(0, 
                SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate().FrameRate - 1)
            {
                Wrap = true
            };

            SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.ValueChanged += CurrentReceivedTimecodeFrameRate_OnValueChanged;
        }

        public LedSwitchAssignerControlViewModel Selected { get; private set; }

        public NumberInRangePropertyViewModel Hours { get; private set; }
        public NumberInRangePropertyViewModel Minutes { get; private set; }
        public NumberInRangePropertyViewModel Seconds { get; private set; }
        public NumberInRangePropertyViewModel Frames { get; private set; }

        public void Apply()
        {
            // Each field is cast to byte. The timecode uses the frame rate current at apply time,
            // which may differ from the rate used when the fields were loaded.
            var timecode = new Timecode(
                SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate(),
                (byte)Hours.Value, (byte)Minutes.Value, (byte)Seconds.Value, (byte)Frames.Value);
            m_cueAutoTransitionUpdater.SetAutoTransitionTime(timecode);
        }

        public void ClearTime()
        {
            Hours.Value = 0;
            Minutes.Value = 0;
            Seconds.Value = 0;
            Frames.Value = 0;
        }

        protected void CueSelected_OnCueChanged(object sender, System.EventArgs eventArgs)
        {
            // With no selected cue the remembered id is dropped, so selecting any cue later
            // reloads its time.
            if (m_cueSelectedReporter.SelectedCue == null)
            {
                m_currentCueUniqueId = null;
                ClearTime();
                return;
            }

            // Fields reload only when the selected cue's unique id differs from the remembered
            // one; a repeated change report for the same cue leaves edits made in the fields in
            // place.
            if (m_currentCueUniqueId == null || m_cueSelectedReporter.SelectedCue.UniqueId != m_currentCueUniqueId)
            {
                m_currentCueUniqueId = m_cueSelectedReporter.SelectedCue.UniqueId;

                var transitionTime = m_cueSelectedReporter.SelectedCue.AutoTransitionTime;
                if ( m_cueSelectedReporter.SelectedCue == null || 
                    transitionTime == null)
                {
                    ClearTime();
                }
                else
                {
                    var autoTransitionTime = new TimeFromTimecode(
                        SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate(),
                        transitionTime);
                    Hours.Value   = (int)autoTransitionTime.Hours;
                    Minutes.Value = (int)autoTransitionTime.Minutes;
                    Seconds.Value = (int)autoTransitionTime.Seconds;
                    Frames.Value  = (int)autoTransitionTime.Frames;
                }
            }
        }

        private void CurrentReceivedTimecodeFrameRate_OnValueChanged(object sender, System.EventArgs eventArgs)
        {
            // Only the limit changes here; Frames.Value is not touched by this handler.
            Frames.MaxValue = SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate().FrameRate - 1;
        }
    }
}
