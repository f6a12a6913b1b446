/*
 * Shows a list of cues and keeps the selected cue centred in the list box. The control subscribes
 * to its CueListViewModel's PropertyChanged when it is loaded or its data context changes, and
 * drops that subscription when it is unloaded or before it switches context. A selection change,
 * becoming visible, a resize or toggling a selected cue's notes each call ScrollToSelectedCue.
 * That method computes a vertical offset from fixed row heights and remembers the last centred cue
 * so it does not scroll again for the same cue. Clicking a scene name asks the view model to
 * select that cue.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SmallScreen.Controls.Automation
{
    public partial class AutomationCueListControl : UserControl
    {
        //=============================================================================
        public static readonly DependencyProperty MasterColourProperty =
            DependencyProperty.Register("MasterColour", typeof(LedColourType),
                typeof(AutomationCueListControl), new UIPropertyMetadata(null));
        public LedColourType MasterColour
        {
            get
            {
                // The cast works on whatever value the dependency property holds, and its metadata
                // gives null when nothing has been set.
                return ((LedColourType)this.GetValue(MasterColourProperty));
            }
            set
            {
                this.SetValue(MasterColourProperty, value);
            }
        }
        //============================================================
        PRIRORA.ViewModel.CueAutomation.CueListViewModel _subscribedViewModel = null;
        /// <summary>
        /// Holds the unique id of the cue that was last centred. It is null until the first scroll,
        /// so the repeat check never skips the first request.
        /// </summary>
        int? _lastScrolledCueUniqueId = null;
        //============================================================
        public AutomationCueListControl()
        {
            InitializeComponent();
        }
        //============================================================
        private void CueIdButton_OnClick(object sender, RoutedEventArgs e)
        {
            var priroraButton = sender as PriroraButton;
            if (priroraButton == null) return;

            var cueVm = priroraButton.DataContext as CueViewModel;
            if (cueVm != null)
            {
                cueVm.AreSceneNotesVisible = !cueVm.AreSceneNotesVisible;
                // Showing or hiding notes changes the row's height, so a selected cue is centred
                // again with notesToggled set. This bypasses the check that skips a cue that is
                // already centred.
                if (cueVm.IsSelected)
                {
                    ScrollToSelectedCue(true);
                }
            }
        }
        //============================================================
        private void SceneNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            var priroraButton = sender as PriroraButton;
            if (priroraButton != null)
            {
                var cueVm = priroraButton.DataContext as CueViewModel;
                if (cueVm != null)
                {
                    (DataContext as CueListViewModel).RequestSelectCue(cueVm.UniqueId);
                }
            }
        }
        //============================================================
        private void ScrollToSelectedCue(bool notesToggled = false)
        {
            var cueListVm = DataContext as CueListViewModel;

            if (cueListVm != null)
            {
                var selectedCueIndex = cueListVm.SelectedCueIndex;
                // A negative or too-large index leaves the scroll position as it is.
                if (selectedCueIndex >= 0 && selectedCueIndex < cueListVm.NonSkippedCueList.Count)
                {
                    var selectedCueUniqueId = cueListVm.SelectedCueUniqueId;
                    // The scroll is skipped when the selected cue is already the one last centred,
                    // unless its notes were just toggled.
                    if (!notesToggled && _lastScrolledCueUniqueId != null && selectedCueUniqueId == _lastScrolledCueUniqueId.Value)
                        return;

                    if (MainListBox != null && MainListBox.GetScrollViewer() != null)
                    {
                        // Each earlier cue counts as 41, plus 100 if its notes are shown. For
                        // example, with index 3 and only cue 1 showing notes, the offset is
                        // 3*41+100 = 223.
                        int verticalOffset = selectedCueIndex * 41;
                        for (int i = 0; i < selectedCueIndex; i++)
                        {
                            var cueViewModel = cueListVm.NonSkippedCueList[i];
                            if (cueViewModel != null && cueViewModel.AreSceneNotesVisible)
                            {
                                verticalOffset += 100;
                            }
                        }

                        // The selected cue's own height uses the same rule: 41, or 141 with its
                        // notes shown.
                        int cueHeight = 41;
                        if (cueListVm.NonSkippedCueList[selectedCueIndex] != null &&
                            cueListVm.NonSkippedCueList[selectedCueIndex].AreSceneNotesVisible)
                        {
                            cueHeight += 100;
                        }

                        // Half of the space that is left above the cue. For a list 400 high and a
                        // 41-high cue, this gives (400-41)/2 = 179.5.
                        double upperOffset = (MainListBox.ActualHeight - cueHeight) / 2;

                        // Scrolling to the cue's top minus that margin centres it. With the
                        // numbers above, the target is 223-179.5 = 43.5.
                        MainListBox.GetScrollViewer().ScrollToVerticalOffset(verticalOffset - upperOffset);

                        // The id is recorded only after a real scroll. If the scroll viewer was
                        // not yet available, a later call tries again instead of being skipped.
                        _lastScrolledCueUniqueId = selectedCueUniqueId;
                    }
                }
            }
            return;
        }
        //============================================================
        private void AutomationCueListControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            SubscribeToDataContext();
        }
        //============================================================
        private void AutomationCueListControl_OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromDataContext();
        }
        //============================================================
        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the SelectedCue notification triggers scrolling; every other property change is
            // ignored.
            if (e.PropertyName.Equals("SelectedCue"))
            {
                ScrollToSelectedCue();
            }
        }
        //============================================================
        private void AutomationCueListControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event fires both when the control is hidden and when it is shown, so scrolling
            // happens only on becoming visible.
            if (IsVisible)
            {
                ScrollToSelectedCue();
            }
        }
        //============================================================
        private void SubscribeToDataContext()
        {
            var cueListVm = DataContext as CueListViewModel;

            // The null check on _subscribedViewModel stops a second handler from being attached
            // when both Loaded and DataContextChanged run for the same view model.
            if (cueListVm != null && _subscribedViewModel == null)
            {
                cueListVm.PropertyChanged += DataContext_PropertyChanged;
                _subscribedViewModel = cueListVm;
                // Aligns the list with the selection the view model already has at the moment of
                // subscribing.
                ScrollToSelectedCue();
            }
        }
        //============================================================
        private void UnsubscribeFromDataContext()
        {
            if (_subscribedViewModel != null)
            {
                // Detaches from the view model that was actually subscribed, which may no longer
                // be the current DataContext.
                _subscribedViewModel.PropertyChanged -= DataContext_PropertyChanged;
                _subscribedViewModel = null;
            }
        }
        //============================================================
        private void AutomationCueListControl_OnDataContextChanged
            (object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old subscription is removed first, so the guard in SubscribeToDataContext lets
            // the new view model attach.
            UnsubscribeFromDataContext();
            SubscribeToDataContext();
        }

        private void MainListBox_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A change in size moves the centre line, so the scroll position is worked out again.
            ScrollToSelectedCue();
        }
    }
}
