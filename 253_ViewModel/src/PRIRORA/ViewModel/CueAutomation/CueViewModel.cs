namespace PRIRORA.ViewModel.CueAutomation
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// One cue of the automation cue list: the navigator's cue, whether it is selected, locked, marked for
    /// editing, its notes shown, and its cross-fade and transition progress.
    /// </summary>
    public class CueViewModel : UIFramework.ViewModel
    {
        private CueValueEventArgs m_cue;
        private bool m_isSelected;
        private bool m_isLocked;
        private bool m_isEditing;
        private bool m_areSceneNotesVisible;
        private double m_crossfadeProgress;
        private double m_transitionProgress;

        public CueViewModel(CueValueEventArgs cue)
        {
            m_cue = cue;
        }

        public CueValueEventArgs Cue
        {
            get { return m_cue; }
            set
            {
                m_cue = value;
                OnPropertyChanged(nameof(Cue));
            }
        }

        public int UniqueId => m_cue.UniqueId;

        public bool IsSelected
        {
            get { return m_isSelected; }
            set { SetField(ref m_isSelected, value, nameof(IsSelected)); }
        }

        public bool IsLocked
        {
            get { return m_isLocked; }
            set { SetField(ref m_isLocked, value, nameof(IsLocked)); }
        }

        public bool IsEditing
        {
            get { return m_isEditing; }
            set { SetField(ref m_isEditing, value, nameof(IsEditing)); }
        }

        public bool AreSceneNotesVisible
        {
            get { return m_areSceneNotesVisible; }
            set { SetField(ref m_areSceneNotesVisible, value, nameof(AreSceneNotesVisible)); }
        }

        public double CrossfadeProgress
        {
            get { return m_crossfadeProgress; }
            set { SetField(ref m_crossfadeProgress, value, nameof(CrossfadeProgress)); }
        }

        public double TransitionProgress
        {
            get { return m_transitionProgress; }
            set { SetField(ref m_transitionProgress, value, nameof(TransitionProgress)); }
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
