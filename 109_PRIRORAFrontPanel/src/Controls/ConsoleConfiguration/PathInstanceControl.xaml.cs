/*
 * A row control for one path instance. It passes format radio button clicks and, in interop mode,
 * DSP checkbox clicks to a parent as events, so the parent decides whether to apply them. Feed
 * point changes go straight to the view model, either by cycling through the points or through a
 * context menu. Previous/next navigation is also handed to the parent, which fills in the event
 * args with the target row. The last clicked format radio button is remembered so that
 * RefreshRadioButtons can uncheck it when the parent refuses the change.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.VirtualKeyboard;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.WpfCustomControls;

#pragma warning disable 1591

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for PathInstanceControl.xaml
    /// </summary>
    public partial class PathInstanceControl : IHasPrevNext
    {
        /// <summary>
        /// The format radio button clicked most recently. It is set in OnRequestLocalFormatChange
        /// and read by RefreshRadioButtons to undo the check after the parent refuses the format.
        /// </summary>
        private PriroraRadioButton m_lastTouchedFormatRadioButton;
        /// <summary>
        /// When true, ToEditEnableCheckBox_OnClick raises RequestLocalDspEnabledChange instead of
        /// calling the view model's Edit directly.
        /// </summary>
        public static readonly DependencyProperty IsInInteropModeProperty =
            DependencyProperty.Register("IsInInteropMode", typeof(bool), typeof(PathInstanceControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Gives navigation through IHasPrevNext the name text box of this row.
        /// </summary>
        PriroraTextBox IHasPrevNext.EditableTextBox
        {
            get
            {
                return EditableNameTextBox;
            }
        }

        public bool IsInInteropMode
        {
            get { return (bool)GetValue(IsInInteropModeProperty); }
            set { SetValue(IsInInteropModeProperty, value); }
        }

        private void FormatRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnRequestLocalFormatChange(sender);
        }

        public PathInstanceControl()
        {
            InitializeComponent();
            // A WPF ContextMenu opens in its own popup and does not pick up the control's
            // DataContext, so each new context is copied onto the menu by hand.
            DataContextChanged += PathInstanceControl_DataContextChanged;
        }

        private void PathInstanceControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a PathInstanceViewModel is copied. Any other value, including null, leaves the
            // menu's earlier context in place.
            if (!(DataContext is PathInstanceViewModel))
            {
                return;
            }

            ApplyDataContextToContextMenu();
        }

        private void ApplyDataContextToContextMenu()
        {
            ContextMenu contextMenu = FeedTypePopupButton.ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.DataContext = DataContext;
            }
        }

        public event EventHandler RequestLocalFormatChange;
        /// <summary>
        /// The button is stored before the view-model check, so RefreshRadioButtons can still act
        /// on it later. The format is not applied here; the event only carries the selector's Id to
        /// whoever listens.
        /// </summary>
        protected virtual void OnRequestLocalFormatChange(object sender)
        {
            var formatIdRadioButton = sender as PriroraRadioButton;
            if (formatIdRadioButton == null)
            {
                return;
            }

            m_lastTouchedFormatRadioButton = formatIdRadioButton;
            var formatIdSelectorViewModel = (FormatIdSelectorViewModel)formatIdRadioButton.DataContext;
            if (formatIdSelectorViewModel == null)
            {
                return;
            }

            RequestLocalFormatChange?.Invoke(this, new FormatIdValueEventArgs(formatIdSelectorViewModel.Id));
        }

        public event EventHandler RequestLocalDspEnabledChange;
        protected virtual void OnRequestLocalDspEnabledChange(object sender)
        {
            var dspCheckBox = sender as PriroraCheckBox;
            if (dspCheckBox == null)
            {
                return;
            }

            // IsChecked is nullable, and an indeterminate (null) state is sent as false.
            RequestLocalDspEnabledChange?.Invoke(this, new BoolValueEventArgs(dspCheckBox.IsChecked.HasValue && dspCheckBox.IsChecked.Value));
        }

        public event EventHandler RequestFindPreviousPath;
        /// <summary>
        /// The event args serve as a return channel: the handler sets PreviousOrNextTextBox. With
        /// no subscriber, the result is null and navigation stops.
        /// </summary>
        protected virtual IHasPrevNext OnRequestFindPreviousPath()
        {
            var eventArgs = new PrevNextEventArgs();
            RequestFindPreviousPath?.Invoke(this, eventArgs);
            return eventArgs.PreviousOrNextTextBox;
        }

        public event EventHandler RequestFindNextPath;
        protected virtual IHasPrevNext OnRequestFindNextPath()
        {
            var eventArgs = new PrevNextEventArgs();
            RequestFindNextPath?.Invoke(this, eventArgs);
            return eventArgs.PreviousOrNextTextBox;
        }
        
        IHasPrevNext IHasPrevNext.GoToPrevious()
        {
            return OnRequestFindPreviousPath();
        }

        IHasPrevNext IHasPrevNext.GoToNext()
        {
            return OnRequestFindNextPath();
        }

        private void FeedTypePopupButton_Click(object sender, RoutedEventArgs e)
        {
            var pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            
            // With exactly two feed points, a click switches straight to the other point and no
            // menu opens. Otherwise, flipping Checked opens or closes the menu through
            // FeedTypePopupButton_OnCheckedChanged.
            if (pathInstanceViewModel.PathInstanceType.AvailableFeedPoints.Count == 2)
            {
                ToggleFeedPoint();
            }
            else
            {
                ToggleFeedPointButtonCheckedState();
            }

        }

        private void FeedTypePopupButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (FeedTypePopupButton.Checked)
            {
                // The menu is placed to the right of the button each time before it opens.
                this.FeedTypePopupButton.ContextMenu.PlacementTarget = this.FeedTypePopupButton;
                this.FeedTypePopupButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                this.FeedTypePopupButton.ContextMenu.IsOpen = true;
            }
            else
            {
                this.FeedTypePopupButton.ContextMenu.IsOpen = false;
            }
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            // However the menu closes, the button is unchecked here, so the next click sets
            // Checked again and reopens the menu.
            this.FeedTypePopupButton.Checked = false;
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFeedType(sender);
        }

        private void MenuItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Ticks the menu item whose Header matches the feed type text shown on the button.
            menuItem.IsChecked = menuItem.Header.Equals(FeedTypePopupText.Text);
        }

        private void ToEditEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as PriroraCheckBox;
            if (checkBox == null)
            {
                return;
            }

            var viewModel = DataContext as PathInstanceViewModel;
            if (viewModel == null)
            {
                return;
            }

            // In interop mode the request goes to the parent for an allowance check. Otherwise it
            // is applied directly, with an indeterminate state treated as false.
            if (IsInInteropMode)
            {
                OnRequestLocalDspEnabledChange(sender);
            }
            else
            {
                viewModel.Edit(checkBox.IsChecked.HasValue && checkBox.IsChecked.Value);
            }
        }

        private void ToggleFeedPointButtonCheckedState()
        {
            FeedTypePopupButton.Checked = !FeedTypePopupButton.Checked;
        }

        private void SelectFeedType(object sender)
        {
            var pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }

            var feedTypeButton = sender as PriroraButton;
            if (feedTypeButton == null)
            {
                return;
            }

            // The menu item's DataContext is expected to be a BusFeedPoint. Toggling Checked
            // afterwards unchecks the button, which closes the menu.
            pathInstanceViewModel.SetLocalFeedType((BusFeedPoint)feedTypeButton.DataContext);
            ToggleFeedPointButtonCheckedState();
        }

        private void ToggleFeedPoint()
        {
            var pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }


            // Steps to the next feed point and wraps around. For example, with [A, B] and the
            // current point B at index 1, the index becomes 2 and wraps to 0, giving A. If the
            // current point is not in the list, IndexOf returns -1, so the index becomes 0 and the
            // first point is chosen.
            int index = pathInstanceViewModel.PathInstanceType.AvailableFeedPoints.IndexOf(pathInstanceViewModel.FeedType) + 1;
            if (index >= pathInstanceViewModel.PathInstanceType.AvailableFeedPoints.Count)
            {
                index = 0;
            }

            pathInstanceViewModel.SetLocalFeedType(pathInstanceViewModel.PathInstanceType.AvailableFeedPoints[index]);
        }

        /// <summary>
        /// Called by the parent after it refuses a format change, with the current format. The last
        /// clicked button is unchecked unless its Id equals that format.
        /// </summary>
        public void RefreshRadioButtons(FormatId format)
        {
            if (m_lastTouchedFormatRadioButton == null)
            {
                return;
            }

            var touchedFormatRadioButton = m_lastTouchedFormatRadioButton.DataContext as FormatIdSelectorViewModel;
            if (touchedFormatRadioButton == null)
            {
                return;
            }
            if (!Equals(touchedFormatRadioButton.Id, format))
            {
                m_lastTouchedFormatRadioButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Lets the parent clear the DSP checkbox after refusing to enable DSP.
        /// </summary>
        public void RefreshCheckBox(bool isChecked)
        {
            EditEnableCheckBox.IsChecked = isChecked;
        }
    }
}
