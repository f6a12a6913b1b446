using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// The settings of a cue destination (written from its callers: the destination display makes
    /// it by the class name 088's CueEventDestinationSettingsValueEventArgs carries, and 109's
    /// EventManagerViewModel sets its cue list reporter beside CueEventSourceSettings'): the cue and
    /// the cue's input action the event fires, read from the reported cue list.
    /// </summary>
    public class CueEventDestinationSettings : EventDestinationSettings
    {
        private int m_cueUniqueId;
        private int m_inputActionIndex;

        public CueEventDestinationSettings()
        {
            if (CueListReporter != null)
            {
                CueListReporter.CueListChanged += OnCueListChanged;
            }
        }

        public static IReportsCueList CueListReporter { get; set; }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && CueListReporter != null)
                {
                    CueListReporter.CueListChanged -= OnCueListChanged;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void OnCueListChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Cue");
            OnPropertyChanged("InputAction");
        }

        /// <summary>
        /// The cue of the reported cue list that the event fires; null without a reporter or such a cue.
        /// </summary>
        public CueValueEventArgs Cue
        {
            get { return CueListReporter?.CueList.Find(cue => cue.UniqueId == m_cueUniqueId); }
        }

        /// <summary>
        /// The cue's input action at the destination's index; null when the cue has none there.
        /// </summary>
        public InputActionEventArgs InputAction
        {
            get
            {
                CueValueEventArgs cue = Cue;
                if (cue != null && cue.InputActions.TryGetValue(m_inputActionIndex, out InputActionEventArgs inputAction))
                {
                    return inputAction;
                }

                return null;
            }
        }

        public override bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            return eventArgs is CueEventDestinationSettingsValueEventArgs;
        }

        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            base.UpdateFromEventArgs(eventArgs);

            if (eventArgs is CueEventDestinationSettingsValueEventArgs newEventArgs)
            {
                if (newEventArgs.CueUniqueId != m_cueUniqueId)
                {
                    m_cueUniqueId = newEventArgs.CueUniqueId;
                    OnPropertyChanged("Cue");
                }

                if (newEventArgs.InputActionIndex != m_inputActionIndex)
                {
                    m_inputActionIndex = newEventArgs.InputActionIndex;
                    OnPropertyChanged("InputAction");
                }
            }
        }

        public override void SendNewSettingsAfterDisabledChanged(bool eventModuleDisabled)
        {
            m_settingsCommitter?.CommitEventModuleSettings(new CueEventDestinationSettingsValueEventArgs(EventRoutingId,
                ModuleRoutingId, !eventModuleDisabled, State, m_cueUniqueId, m_inputActionIndex));
        }
    }
}
