namespace PRIRORA.Utils.MVVM
{
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// An actions list whose slots hold actions of the kinds TActionType names: the kind the
    /// panel edits (SelectedActionType) beside the kind the cue holds (AppliedSelectedActionType).
    /// </summary>
    public abstract class ActionsListViewModel<TActionType> : ActionsListViewModel where TActionType : struct
    {
        private TActionType m_selectedActionType;
        private TActionType m_appliedSelectedActionType;

        protected ActionsListViewModel(int maxGpios) : base(maxGpios)
        {
        }

        public TActionType SelectedActionType
        {
            get { return m_selectedActionType; }
            set { m_selectedActionType = value; OnPropertyChanged("SelectedActionType"); }
        }

        public TActionType AppliedSelectedActionType
        {
            get { return m_appliedSelectedActionType; }
            private set { m_appliedSelectedActionType = value; OnPropertyChanged("AppliedSelectedActionType"); }
        }

        /// <summary>
        /// Records the kind the cue holds and shows it as the edited kind too.
        /// </summary>
        protected void SetAppliedActionType(TActionType actionType)
        {
            AppliedSelectedActionType = actionType;
            SelectedActionType = actionType;
        }
    }
}
