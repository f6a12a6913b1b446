/*
 * Code-behind for one path instance: it handles the format radio buttons, the edit check box, the
 * feed-type chooser button with its context menu, and previous/next navigation between name boxes.
 * Some actions go straight to the PathInstanceViewModel in the DataContext (Edit,
 * SetLocalFeedType). Others are raised as events for a listener, which for navigation also
 * supplies the answer through the event args. The chooser button's Checked state drives the menu:
 * checking it opens the menu, closing the menu unchecks it. The last clicked format radio button
 * is remembered so that RefreshRadioButtons can later uncheck it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.VirtualKeyboard;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for PathInstanceControl.xaml
    /// </summary>
    public partial class PathInstanceControl : IHasPrevNext
    {
        /// <summary>
        /// Defaults to false. When true, the edit check box raises RequestLocalDspEnabledChange
        /// instead of calling Edit on the view model.
        /// </summary>
        public static readonly DependencyProperty IsInInteropModeProperty =
            DependencyProperty.Register("IsInInteropMode", typeof(Boolean), typeof(PathInstanceControl), new PropertyMetadata(false));

        /// <summary>
        /// Last format radio button passed to OnRequestLocalFormatChange. It is null until the
        /// first click and is read only by RefreshRadioButtons.
        /// </summary>
        private PriroraRadioButton _activeTempReadRadioButton;

        public PathInstanceControl()
        {
            InitializeComponent();

            //Do this setup AFTER Initialise(), otherwise things explode.
            DataContextChanged += PathInstanceControl_DataContextChanged;
        }

        #region IHasPrevNext Members

        /// <summary>
        /// The name edit box that previous/next navigation moves focus between.
        /// </summary>
        PriroraTextBox IHasPrevNext.EditableTextBox
        {
            get { return _nameEdit; }
        }

        /// <summary>
        /// Returns what a RequestFindPreviousPath subscriber wrote into the args, or the args'
        /// initial value when nobody subscribes.
        /// </summary>
        IHasPrevNext IHasPrevNext.GoToPrevious()
        {
            return OnRequestFindPreviousPath();
        }

        IHasPrevNext IHasPrevNext.GoToNext()
        {
            return OnRequestFindNextPath();
        }

        #endregion

        public bool IsInInteropMode
        {
            get { return (bool)GetValue(IsInInteropModeProperty); }
            set { SetValue(IsInInteropModeProperty, value); }
        }

        /// <summary>
        /// Any DataContext other than a PathInstanceViewModel, null included, is ignored, and the
        /// menu keeps its previous DataContext.
        /// </summary>
        private void PathInstanceControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is PathInstanceViewModel)) return;

            Load();
        }

        private void Load()
        {
            //Format the drop down.
            ContextMenu contextMenu = _channelChooserButton.ContextMenu;
            // The menu is opened by setting IsOpen from code, so its DataContext is copied by hand
            // to bind its items to the same view model.
            if (contextMenu != null) contextMenu.DataContext = DataContext;
        }

        public event EventHandler RequestLocalFormatChange;

        /// <summary>
        /// A null DataContext on the button stops the event from being raised. A DataContext of
        /// another type makes the hard cast throw InvalidCastException.
        /// </summary>
        protected virtual void OnRequestLocalFormatChange(object sender)
        {
            PriroraRadioButton button = sender as PriroraRadioButton;
            if (button == null) return;

            // Stored before the view model check, so RefreshRadioButtons still sees this button
            // even when no event was raised.
            _activeTempReadRadioButton = button;

            FormatIdSelectorViewModel formatIdSelectorViewModel = (FormatIdSelectorViewModel) button.DataContext;
            if (formatIdSelectorViewModel == null) return;

            if (RequestLocalFormatChange != null) RequestLocalFormatChange(this, new FormatIdValueEventArgs(formatIdSelectorViewModel.Id));
        }


        public event EventHandler RequestLocalDspEnabledChange;
        /// <summary>
        /// The event value is true only when IsChecked is true; an indeterminate (null) state is
        /// sent as false.
        /// </summary>
        protected virtual void OnRequestLocalDspEnabledChange(object sender)
        {
            PriroraCheckBox button = sender as PriroraCheckBox;

            if (button == null) return;
            RequestLocalDspEnabledChange?.Invoke(this, new BoolValueEventArgs(button.IsChecked.HasValue && button.IsChecked.Value));
        }

        public event EventHandler RequestFindPreviousPath;
        /// <summary>
        /// A fresh args object is made per call, so a subscriber fills PreviousOrNextTextBox for
        /// this request only.
        /// </summary>
        protected virtual IHasPrevNext OnRequestFindPreviousPath()
        {
            PrevNextEventArgs args = new PrevNextEventArgs();
            RequestFindPreviousPath?.Invoke(this, args);
            return args.PreviousOrNextTextBox;
        }

        public event EventHandler RequestFindNextPath;
        protected virtual IHasPrevNext OnRequestFindNextPath()
        {
            PrevNextEventArgs args = new PrevNextEventArgs();
            RequestFindNextPath?.Invoke(this, args);
            return args.PreviousOrNextTextBox;
        }

        private void FormatRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnRequestLocalFormatChange(sender);
        }

        /// <summary>
        /// With exactly two feed points a click swaps between them; any other count, including zero
        /// or one, opens the picker instead.
        /// </summary>
        private void FeedTypePopupButton_Click(object sender, RoutedEventArgs e)
        {
            PathInstanceViewModel pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }

            // If there are only two possible connections then click will switch through them
            if (pathInstanceViewModel.PathInstanceType.AvailableFeedPoints.Count == 2)
            {
                CycleFeedType();
            }
            else
            {
                // Otherwise open the picker
                ToggleFeedTypePopup();
            }
        }

        /// <summary>
        /// Runs both when the user toggles the button and when code sets Checked, as
        /// ToggleFeedTypePopup and ContextMenu_OnClosed do. The menu is placed to the right of the
        /// button.
        /// </summary>
        private void FeedTypePopupButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_channelChooserButton.Checked)
            {
                //Popup the menu if its been checked by the picker.
                _channelChooserButton.ContextMenu.PlacementTarget = _channelChooserButton;
                _channelChooserButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                _channelChooserButton.ContextMenu.IsOpen = true;
            }
            else
            {
                //Close the menu if its been unchecked by code.
                _channelChooserButton.ContextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Keeps the button in step with the closed menu. The unchecked branch of
        /// FeedTypePopupButton_OnCheckedChanged then sets IsOpen to false again, which is harmless.
        /// </summary>
        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            //Go back.
            _channelChooserButton.Checked = false;
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFeedType(sender);
        }

        /// <summary>
        /// Ticks only the entry whose header equals the feed name currently shown in _selectedText.
        /// The comparison uses the header's own Equals, so a non-string header never matches.
        /// </summary>
        private void MenuItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            item.IsChecked = item.Header.Equals(_selectedText.Text);
        }

        /// <summary>
        /// Both null checks run before the interop test, so the DSP event is raised only when the
        /// DataContext is a PathInstanceViewModel.
        /// </summary>
        private void ToEditEnableCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            PriroraCheckBox checkBox = sender as PriroraCheckBox;
            if (checkBox == null) return;
            PathInstanceViewModel pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null) return;

            if (IsInInteropMode){
                OnRequestLocalDspEnabledChange(sender);
                return;
            }

            pathInstanceViewModel.Edit(checkBox.IsChecked.HasValue && checkBox.IsChecked.Value);
        }

        private void ToggleFeedTypePopup()
        {
            // Toggle Popup State
            _channelChooserButton.Checked = !_channelChooserButton.Checked;
        }

        /// <summary>
        /// The menu item's DataContext must be a BusFeedPoint, or the cast throws. The toggle
        /// afterwards unchecks the button, which closes the menu through
        /// FeedTypePopupButton_OnCheckedChanged.
        /// </summary>
        private void SelectFeedType(object sender)
        {
            PathInstanceViewModel pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null) return;

            PriroraButton menuItem = sender as PriroraButton;
            if (menuItem == null) return;
            pathInstanceViewModel.SetLocalFeedType((BusFeedPoint)menuItem.DataContext);

            // And close the menu, because we're a nice person.
            ToggleFeedTypePopup();
        }

        /// <summary>
        /// Steps to the next feed point and wraps to the start. For example, with [A, B] and
        /// current B, IndexOf gives 1, so nextValue becomes 2 and wraps to 0, selecting A. If the
        /// current feed is not in the list, IndexOf gives -1 and the first entry is chosen.
        /// </summary>
        private void CycleFeedType()
        {
            PathInstanceViewModel pathInstanceViewModel = DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null) return;

            int nextValue = pathInstanceViewModel.PathInstanceType.AvailableFeedPoints.IndexOf(pathInstanceViewModel.FeedType) + 1;
            if (nextValue >= pathInstanceViewModel.PathInstanceType.AvailableFeedPoints.Count) nextValue = 0;
            pathInstanceViewModel.SetLocalFeedType(pathInstanceViewModel.PathInstanceType.AvailableFeedPoints[nextValue]);
        }

        /// <summary>
        /// Only unchecks the remembered button, when its Id differs from the given format. It never
        /// checks a button, and does nothing before any format click. object.Equals also copes with
        /// null values.
        /// </summary>
        public void RefreshRadioButtons(FormatId format)
        {
            if (_activeTempReadRadioButton == null) return;
            FormatIdSelectorViewModel formatIdSelectorViewModel = _activeTempReadRadioButton.DataContext as FormatIdSelectorViewModel;
            if (formatIdSelectorViewModel == null) return;
            if (!object.Equals(formatIdSelectorViewModel.Id, format)) _activeTempReadRadioButton.IsChecked = false;
        }
    }
}
