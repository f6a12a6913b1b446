/*
 * Lets the user choose a bus feed point and a format for a new path instance, keeping the choice
 * in the ChosenFeedPoint dependency property and raising NewPathAdded when a format button is
 * clicked. DataContextChanged, Loaded and Unloaded keep at most one PathCollectionViewModel in
 * viewModelSubscribedTo and attach or detach the handler that picks a first feed point once the
 * list arrives. The feed point button cycles directly between exactly two feed points and
 * otherwise opens a context menu, whose open state follows the button's Checked state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.WpfCustomControls;
using MenuItem=System.Windows.Controls.MenuItem;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for NewPathInstanceControl.xaml
    /// </summary>
    public partial class NewPathInstanceControl
    {
        public static readonly DependencyProperty ChosenFeedPointProperty =
            DependencyProperty.Register("ChosenFeedPoint", typeof (BusFeedPoint), typeof (NewPathInstanceControl), new PropertyMetadata(BusFeedPoint.NotUsed));

        public BusFeedPoint ChosenFeedPoint
        {
            get { return (BusFeedPoint) GetValue(ChosenFeedPointProperty); }
            set { SetValue(ChosenFeedPointProperty, value); }
        }

        /// <summary>
        /// The view model already handled by SubscribeToViewModel; while set, further subscribe
        /// calls do nothing, and it is set even when no handler was attached.
        /// </summary>
        private PathCollectionViewModel viewModelSubscribedTo;

        public NewPathInstanceControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// With no feed points yet, waits for AvailableFeedPointsChanged; otherwise picks the first
        /// feed point at once unless the chosen one is among them.
        /// </summary>
        private void SubscribeToViewModel()
        {
            var pathCollectionVM = DataContext as PathCollectionViewModel;
            // The check on viewModelSubscribedTo turns a Loaded that follows DataContextChanged
            // into a no-op, so the handler is not attached twice for one view model.
            if (pathCollectionVM != null && viewModelSubscribedTo == null)
            {
                if (pathCollectionVM.PathsType.AvailableFeedPoints == null
                    || pathCollectionVM.PathsType.AvailableFeedPoints.Count == 0)
                {
                    pathCollectionVM.PathsType.AvailableFeedPointsChanged += PathsType_AvailableFeedPointsChanged;
                }
                else if (!pathCollectionVM.PathsType.AvailableFeedPoints.Contains(ChosenFeedPoint))
                {
                    // Example: with the default NotUsed and a list [X, Y] that does not contain
                    // it, X becomes the choice.
                    ChosenFeedPoint = pathCollectionVM.PathsType.AvailableFeedPoints[0];
                }

                viewModelSubscribedTo = pathCollectionVM;
            }
        }

        private void UnsubscribeFromViewModel()
        {
            if (viewModelSubscribedTo != null)
            {
                // Detaching runs whether or not a handler was attached, and clearing the field
                // lets the next Loaded or context change subscribe again.
                viewModelSubscribedTo.PathsType.AvailableFeedPointsChanged -= PathsType_AvailableFeedPointsChanged;
                viewModelSubscribedTo = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The old view model is released first, so switching to another
            // PathCollectionViewModel moves the subscription instead of stacking handlers.
            UnsubscribeFromViewModel();
            if (DataContext as PathCollectionViewModel != null)
            {
                UpdateContextMenuDataContext();
                SubscribeToViewModel();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToViewModel();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromViewModel();
        }

        private void PathsType_AvailableFeedPointsChanged(object sender, System.EventArgs e)
        {
            var pathCollectionVM = DataContext as PathCollectionViewModel;
            if (pathCollectionVM == null)
            {
                return;
            }
            var pathTypesVM = sender as PathTypeDetailsViewModel;
            if (pathTypesVM == null)
            {
                return;
            }

            // Only a first arrival fills the choice: once ChosenFeedPoint is something other than
            // NotUsed, the handler leaves it and stays attached until unsubscribed.
            if (pathTypesVM.AvailableFeedPoints.Count > 0 && ChosenFeedPoint == BusFeedPoint.NotUsed)
            {
                ChosenFeedPoint = pathTypesVM.AvailableFeedPoints[0];
                // The handler removes itself after picking, so later list changes do not override
                // the choice.
                pathCollectionVM.PathsType.AvailableFeedPointsChanged -= PathsType_AvailableFeedPointsChanged;
            }
        }

        public event EventHandler NewPathAdded;

        /// <summary>
        /// Subscribers receive plain EventArgs by type and must cast to FormatIdValueEventArgs to
        /// read the format id.
        /// </summary>
        protected virtual void OnNewPathAdded(FormatNameAndIdData formatData)
        {
            var handler = NewPathAdded;
            if (handler != null)
            {
                handler(this, new FormatIdValueEventArgs(formatData.IdFromFormatName));
            }
        }
        
        /// <summary>
        /// A ContextMenu is not in the control's visual tree and does not inherit its DataContext,
        /// so the view model is copied onto it by hand.
        /// </summary>
        private void UpdateContextMenuDataContext()
        {
            var contextMenu = FeedTypePopup.ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.DataContext = DataContext;
            }
        }

        private void FeedTypePopupButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            var pathCollectionVM = DataContext as PathCollectionViewModel;           
            if (pathCollectionVM == null)
            {
                return;
            }

            if (FeedTypePopup.Checked)
            {
                // Items are reloaded from AvailableFeedPoints each time the menu opens, so it
                // shows the current list.
                FeedTypePopup.ContextMenu.ItemsSource = pathCollectionVM.PathsType.AvailableFeedPoints;
                FeedTypePopup.ContextMenu.PlacementTarget = FeedTypePopup;
                FeedTypePopup.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                FeedTypePopup.ContextMenu.IsOpen = true;
            }
            else
            {
                FeedTypePopup.ContextMenu.IsOpen = false;
            }
        }
        private void FeedTypePopupButton_Click(object sender, RoutedEventArgs e)
        {
            var pathCollectionVM = DataContext as PathCollectionViewModel; 
            if (pathCollectionVM == null)
            {
                return;
            }

            // Example: with feed points [A, B] a click switches to the other without a menu; with
            // one, or three or more, the menu toggles.
            if (pathCollectionVM.PathsType.AvailableFeedPoints.Count == 2)
            {
                SelectNextFeedPoint();
            }
            else
            {
                ToggleFeedTypePopup();
            }
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFeedPointFromMenuItem(sender);
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            // Keeps the button unchecked when the menu closes by any route, such as a click
            // outside it, so the next click opens it again.
            FeedTypePopup.Checked = false;
        }

        private void MenuItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            menuItem.IsChecked = menuItem.DataContext.Equals(FeedTypePopup.DataContext);
        }
        
        private void FormatRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            var formatRadioButton = sender as PriroraRadioButton;
            if (formatRadioButton == null)
            {
                return;
            }

            OnNewPathAdded((FormatNameAndIdData)formatRadioButton.DataContext);
            // Unchecking right away leaves no format shown as selected after a path is added.
            formatRadioButton.IsChecked = false;
        }

        private void ToggleFeedTypePopup()
        {
            FeedTypePopup.Checked = ! FeedTypePopup.Checked;
        }

        private void SelectNextFeedPoint()
        {
            var pathCollectionVM = DataContext as PathCollectionViewModel;           
            if (pathCollectionVM == null)
            {
                return;
            }

            var uiSelectedFeedPoint = (BusFeedPoint) FeedTypePopup.DataContext;
            // Example: list [A, B] with current B gives index 2, which wraps to 0, so A; a current
            // value not in the list gives -1 plus 1, so the first entry.
            int currentIndex = pathCollectionVM.PathsType.AvailableFeedPoints.IndexOf(uiSelectedFeedPoint) + 1;
            if (currentIndex >= pathCollectionVM.PathsType.AvailableFeedPoints.Count)
            {
                currentIndex = 0;
            }

            ChosenFeedPoint = pathCollectionVM.PathsType.AvailableFeedPoints[currentIndex];
        }

        private void SelectFeedPointFromMenuItem(object item)
        {
            var button = item as PriroraButton;
            if (button == null)
            {
                return;
            }
            ChosenFeedPoint = (BusFeedPoint) button.DataContext;
            // While the menu is open Checked is true, so toggling unchecks the button, and
            // FeedTypePopupButton_OnCheckedChanged closes the menu for an unchecked state.
            ToggleFeedTypePopup();
        }
    }
}
