namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// View model for scene notes panel.
    /// </summary>
    public class SceneNotesViewModel : CueDetailsPanelViewModel
    {
        private readonly IUpdatesCueInformation m_cueInformationUpdater;

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneNotesViewModel"/> class.
        /// </summary>
        /// <param name="cueSelectedReporter">The handler of the selected cue.</param>
        /// <param name="cueInfoUpdater">Interface used to updated the cue notes.</param>
        public SceneNotesViewModel(IReportsCueListSelected cueSelectedReporter, IUpdatesCueInformation cueInfoUpdater)
        : base(cueSelectedReporter)
        {
            m_cueInformationUpdater = cueInfoUpdater;

            base.SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {
                    "SceneNotesSelected", (Selected = new LedSwitchAssignerControlViewModel())
                },
            };
        }

        /// <summary>
        /// Gets the Selected control view model which is the control that shows the SceneNotes panel is selected.
        /// </summary>
        public LedSwitchAssignerControlViewModel Selected { get; private set; }

        /// <summary>
        /// Gets the notes of the selected cue.
        /// </summary>
        public string SelectedCueNotes
        {
            get
            {
                // With no reporter or no selected cue the getter returns an empty string, so
                // bindings never receive null from this path.
                if (m_cueSelectedReporter == null || m_cueSelectedReporter.SelectedCue == null)
                {
                    return "";
                }

                return m_cueSelectedReporter.SelectedCue.Notes;
            }
        }

        /// <summary>
        /// Applies the notes entered to the cue.
        /// </summary>
        /// <param name="newNotes">The new notes for the selected cue.</param>
        public void Apply(string newNotes)
        {
            // The notes are written through the updater to the cue that is currently selected, not
            // to a cue this panel keeps itself.
            m_cueInformationUpdater.SetCueNewNotes(newNotes);
        }

        /// <summary>
        /// Occurs when the notes attached to the selected cue has changed.
        /// </summary>
        public event EventHandler SelectedCueNotesChanged;

        /// <summary>
        /// Raises the <see cref="SelectedCueNotesChanged"/> event.
        /// </summary>
        protected virtual void OnSelectedCueNotesChanged()
        {
            SelectedCueNotesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        protected override void CueSelected_OnCueChanged(object sender, EventArgs eventArgs)
        {
            // Both the property change and the separate event are raised, so listeners on either
            // one see the new cue's notes.
            OnPropertyChanged(nameof(SelectedCueNotes));
            OnSelectedCueNotesChanged();
        }
    }
}
