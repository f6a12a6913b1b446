/*
 * Code-behind for the control that adds a new path instance: it holds the chosen bus feed point,
 * lets the user change it through a popup button, and raises NewPathAdded when a format radio
 * button is clicked. With a PathCollectionViewModel as DataContext, DataContextChanged or Loaded
 * picks the first available feed point, or, if there are none yet, listens for
 * AvailableFeedPointsChanged until one appears. The stored view model lets the handler be removed
 * on Unloaded or on a DataContext change. With exactly two feed points the button swaps between
 * them; otherwise it opens a context menu that lists them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for NewPathInstanceControl.xaml
    /// </summary>
    public partial class NewPathInstanceControl : UserControl
    {
        /// <summary>
        /// Defaults to default(BusFeedPoint). PathsType_AvailableFeedPointsChanged compares against
        /// that value to tell whether a feed point has been chosen yet.
        /// </summary>
        public static readonly DependencyProperty ChosenFeedPointProperty = DependencyProperty.Register("ChosenFeedPoint", typeof(BusFeedPoint), typeof(NewPathInstanceControl), new PropertyMetadata(default(BusFeedPoint)));
        /// <summary>
        /// Raised with FormatIdValueEventArgs that carry the format id, although it is declared as
        /// a plain EventHandler, so handlers must cast the args to read the id.
        /// </summary>
        public event EventHandler NewPathAdded;
        /// <summary>
        /// The view model whose PathsType this control has set up against. A non-null value also
        /// means setup has run, even when no handler was attached.
        /// </summary>
        private PathCollectionViewModel m_subscribedPathCollectionViewModel;

        public NewPathInstanceControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public BusFeedPoint ChosenFeedPoint
        {
            get { return (BusFeedPoint) GetValue(ChosenFeedPointProperty); }
            set { SetValue(ChosenFeedPointProperty, value); }
        }

        /// <summary>
        /// Called from both DataContextChanged and Loaded. The stored reference makes the second
        /// call do nothing. The handler is attached only while no feed points exist yet; otherwise
        /// the first one is chosen straight away unless a listed one is already chosen.
        /// </summary>
        private void SubscribeToDataContextIfNotSubscribed()
        {
            PathCollectionViewModel pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel != null && m_subscribedPathCollectionViewModel == null)
            {
                if (pathCollectionViewModel.PathsType.AvailableFeedPoints == null || pathCollectionViewModel.PathsType.AvailableFeedPoints.Count == 0)
                {
                    pathCollectionViewModel.PathsType.AvailableFeedPointsChanged += PathsType_AvailableFeedPointsChanged;
                }
                else if (pathCollectionViewModel.PathsType.AvailableFeedPoints.IndexOf(ChosenFeedPoint) < 0)
                {
                    ChosenFeedPoint = pathCollectionViewModel.PathsType.AvailableFeedPoints[0];
                }

                m_subscribedPathCollectionViewModel = pathCollectionViewModel;
            }
        }

        private void UnsubscribeFromPathCollectionViewModel()
        {
            if (m_subscribedPathCollectionViewModel != null)
            {
                m_subscribedPathCollectionViewModel.PathsType.AvailableFeedPointsChanged -= PathsType_AvailableFeedPointsChanged;
                // Clearing the field lets the next DataContextChanged or Loaded run setup again.
                m_subscribedPathCollectionViewModel = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Unsubscribing first stops the old view model from calling back into this control
            // after the switch.
            UnsubscribeFromPathCollectionViewModel();

            // A null or other DataContext leaves the control unsubscribed.
            if (!(DataContext is PathCollectionViewModel)) return;

            // The Context Menu isn't part of the Visual Tree, but will
            // still need the DataContext to be filled in correctly.
            ApplyDataContextToContextMenu();

            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Covers an unload followed by a reload with the same DataContext: Unloaded cleared
            // the field, and DataContextChanged does not fire again in that case.
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromPathCollectionViewModel();
        }

        private void PathsType_AvailableFeedPointsChanged(object sender, EventArgs e)
        {
            PathCollectionViewModel pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null) return;

            // The sender is expected to be the PathTypeDetailsViewModel that raised the event, and
            // its list is the one read below.
            PathTypeDetailsViewModel pathTypeDetailsViewModel = sender as PathTypeDetailsViewModel;
            if (pathTypeDetailsViewModel == null) return;

            // Chooses a feed point only while none is chosen, then detaches. The stored field
            // stays set, so later Loaded calls do not attach the handler again.
            if (pathTypeDetailsViewModel.AvailableFeedPoints.Count > 0 && ChosenFeedPoint == default(BusFeedPoint))
            {
                ChosenFeedPoint = pathTypeDetailsViewModel.AvailableFeedPoints[0];
                pathCollectionViewModel.PathsType.AvailableFeedPointsChanged -= PathsType_AvailableFeedPointsChanged;
            }
        }

        private void ApplyDataContextToContextMenu()
        {
            ContextMenu contextMenu = FeedTypePopupButton.ContextMenu;
            // A null ContextMenu is skipped.
            if (contextMenu != null) contextMenu.DataContext = DataContext;
        }

        /// <summary>
        /// When checked, the menu is refilled from the current feed point list each time and opened
        /// to the right of the button. ContextMenu_OnClosed resets Checked, which re-enters here
        /// and takes the closing branch.
        /// </summary>
        private void FeedTypePopupButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            PathCollectionViewModel viewModel = DataContext as PathCollectionViewModel;
            if (viewModel == null) return;
            if (FeedTypePopupButton.Checked)
            {
                FeedTypePopupButton.ContextMenu.ItemsSource = viewModel.PathsType.AvailableFeedPoints;
                FeedTypePopupButton.ContextMenu.PlacementTarget = FeedTypePopupButton;
                FeedTypePopupButton.ContextMenu.Placement = PlacementMode.Right;
                FeedTypePopupButton.ContextMenu.IsOpen = true;
            }
            else
            {
                FeedTypePopupButton.ContextMenu.IsOpen = false;
            }
        }

        private void FeedTypePopupButton_Click(object sender, RoutedEventArgs e)
        {
            PathCollectionViewModel viewModel = DataContext as PathCollectionViewModel;
            if (viewModel == null) return;
            // Example: with feed points [A, B], each click swaps A and B directly with no menu.
            // Any other count opens or closes the menu instead.
            if (viewModel.PathsType.AvailableFeedPoints.Count == 2)
            {
                ToggleFeedPoint();
            }
            else
            {
                ToggleFeedPointButtonCheckedState();
            }
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFeedType(sender);
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            FeedTypePopupButton.Checked = false;
        }

        private void MenuItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Ticks the menu item whose feed point equals the popup button's DataContext, which
            // ToggleFeedPoint also treats as the current feed point.
            menuItem.IsChecked = menuItem.DataContext.Equals(FeedTypePopupButton.DataContext);
        }

        private void FormatRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            PriroraRadioButton radioButton = sender as PriroraRadioButton;
            if (radioButton == null) return;
            OnNewPathAdded((FormatNameAndIdData) radioButton.DataContext);
            // Unchecking at once makes the radio button a one-shot trigger, so the same format can
            // be added again with another click.
            radioButton.IsChecked = false;
        }

        private void ToggleFeedPointButtonCheckedState()
        {
            FeedTypePopupButton.Checked = !FeedTypePopupButton.Checked;
        }

        private void ToggleFeedPoint()
        {
            PathCollectionViewModel viewModel = DataContext as PathCollectionViewModel;
            if (viewModel == null) return;

            // Assumes the button's DataContext is a BusFeedPoint. If it is not in the list,
            // IndexOf gives -1 and the increment below picks index 0.
            BusFeedPoint currentFeedPoint = (BusFeedPoint)FeedTypePopupButton.DataContext;

            int feedPointIndex = viewModel.PathsType.AvailableFeedPoints.IndexOf(currentFeedPoint);

            ++feedPointIndex;

            // Wraps past the end: with 3 feed points, index 2 becomes 3 and is reset to 0.
            if (feedPointIndex >= viewModel.PathsType.AvailableFeedPoints.Count)
                feedPointIndex = 0;

            ChosenFeedPoint = viewModel.PathsType.AvailableFeedPoints[feedPointIndex];
        }

        private void SelectFeedType(object sender)
        {
            // Any sender that is not a PriroraButton is ignored, so such a click changes nothing.
            FrameworkElement frameworkElement = sender as PriroraButton;
            if (frameworkElement == null) return;

            ChosenFeedPoint = (BusFeedPoint) frameworkElement.DataContext;

            // Flips Checked, normally from true to false, which closes the menu through
            // FeedTypePopupButton_OnCheckedChanged.
            ToggleFeedPointButtonCheckedState();
        }

        protected virtual void OnNewPathAdded(FormatNameAndIdData formatData)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler is removed in between.
            EventHandler handler = NewPathAdded;
            if (handler != null) handler(this, new FormatIdValueEventArgs(formatData.IdFromFormatName));
        }
    }
}
