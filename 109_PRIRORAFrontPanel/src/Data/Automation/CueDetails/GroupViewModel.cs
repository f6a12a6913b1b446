namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// View model for the group panel.
    /// </summary>
    public class GroupViewModel : CueDetailsPanelViewModel
    {
        private readonly IUpdatesCueInformation m_cueInformationUpdater;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupViewModel"/> class.
        /// </summary>
        /// <param name="cueSelectedReporter">Reports any new cue selection from the cue list.</param>
        /// <param name="cueInfoUpdater">Interface used to update the cue range and group.</param>
        public GroupViewModel(IReportsCueListSelected cueSelectedReporter, IUpdatesCueInformation cueInfoUpdater)
        : base(cueSelectedReporter)
        {
            // Ten ids from 1 to 10 in a fixed display order rather than numeric order; the panel
            // shows them in this sequence, so changing the list reorders the buttons.
            List<int> displayOrder = new List<int> { 5, 4, 1, 7, 2, 10, 3, 9, 6, 8 };
            // GroupColour indexes EditGroupLedColours by id, so every id added here must be a
            // valid index in that table.
            GroupIds = new ObservableCollection<GroupIdViewModel>(displayOrder.Select(n => new GroupIdViewModel(n)));
            m_cueInformationUpdater = cueInfoUpdater;

            base.SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {
                    "GroupSelected", (Selected = new LedSwitchAssignerControlViewModel())
                },
            };
        }

        /// <summary>
        /// Gets the Selected control view model which is the control that shows the Group panel is selected.
        /// </summary>
        public LedSwitchAssignerControlViewModel Selected { get; private set; }

        /// <summary>
        /// Gets the currently selected Group Id.
        /// </summary>
        public int SelectedCueGroup
        {
            get
            {
                // With no reporter or no selected cue the getter returns 0, the value that stands
                // for "no group", instead of throwing.
                if (m_cueSelectedReporter == null || m_cueSelectedReporter.SelectedCue == null)
                {
                    return 0;
                }

                return m_cueSelectedReporter.SelectedCue.GroupId.GroupId;
            }
        }

        /// <summary>
        /// Gets the collection of group ids for the group panel.
        /// </summary>
        public ObservableCollection<GroupIdViewModel> GroupIds { get; private set; }

        /// <summary>
        /// Sets the group of the currently select cue.
        /// </summary>
        /// <param name="groupId">Group Id to set.</param>
        public void SetGroup(int groupId)
        {
            // The group is applied through the updater to whatever cue is currently selected; this
            // view model keeps no cue of its own.
            m_cueInformationUpdater.SetGroupValue(groupId);
        }

        /// <inheritdoc/>>
        protected override void CueSelected_OnCueChanged(object sender, System.EventArgs eventArgs)
        {
            // SelectedCueGroup is computed on every read, so a new cue selection has to raise the
            // property change itself or bindings keep the old group.
            OnPropertyChanged(nameof(SelectedCueGroup));
        }

        /// <summary>
        /// View model for a group id.
        /// </summary>
        public class GroupIdViewModel : ViewModel
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="GroupIdViewModel"/> class.
            /// </summary>
            /// <param name="groupId">Group Id to be associated.</param>
            public GroupIdViewModel(int groupId)
            {
                GroupId = groupId;
            }

            /// <summary>
            /// Gets the group Id of this view model, 0 implies no group.
            /// </summary>
            public int GroupId { get; private set; }

            /// <summary>
            /// Gets the displayable version of the group ID, resides in the range of 1-10.
            /// </summary>
            public string GroupIdStr => GroupId.ToString() ?? "";

            /// <summary>
            /// Gets the group color associated with this <see cref="GroupId"/>.
            /// </summary>
            public LedColourType GroupColour => ColourConstants.EditGroupLedColours[GroupId];
        }
    }
}
