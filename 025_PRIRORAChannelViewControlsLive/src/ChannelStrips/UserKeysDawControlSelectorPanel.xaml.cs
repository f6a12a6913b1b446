/*
 * Switches a panel between a DAW control popout and a user keys popout, keeping the visibility of
 * the two and the IsUserKeysSelected flag on the DawUserKeyControlsWrapperViewModel in step. The
 * constructor shows the DAW popout, and Loaded switches to user keys when the DataContext is that
 * wrapper. Menu items opened from a button's context menu carry a view model as CommandParameter,
 * whose type picks which popout to show; either choice also leaves HoldButtonStyle checked. Click
 * and touch-up on a menu item take the same path, and the touch path also closes the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.ChannelView.ViewModels.Common.UserKeys;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for UserKeysDawControlSelectorPanel.xaml
    /// </summary>
    public partial class UserKeysDawControlSelectorPanel : UserControl
    {
        public UserKeysDawControlSelectorPanel()
        {
            this.InitializeComponent();
            // InitializeComponent must run first because it assigns the named popout fields set in
            // the next lines.
            this.Loaded += this.UserKeysDawControlSelectorPanel_Loaded;

            //force DAW fader controls to be default
            this.UserKeysControlPopout.Visibility = Visibility.Collapsed;
            // These defaults last only until Loaded, and remain when the DataContext is not a
            // DawUserKeyControlsWrapperViewModel.
            this.DawControlPopout.Visibility = Visibility.Visible;
        }

        private void UserKeysDawControlSelectorPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other DataContext type gives null and leaves the DAW popout showing.
            DawUserKeyControlsWrapperViewModel localViewModel = this.DataContext as DawUserKeyControlsWrapperViewModel;
            if (localViewModel != null)
            {
                localViewModel.IsUserKeysSelected = true;
                this.DawControlPopout.Visibility = Visibility.Collapsed;
                this.UserKeysControlPopout.Visibility = Visibility.Visible;
            }
        }

        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            Button senderButton = sender as Button;
            if (senderButton != null)
            {
                // The menu is opened from code and placed left of the button; every button wired
                // to this handler needs a ContextMenu, as a null one would throw here.
                senderButton.ContextMenu.Placement = PlacementMode.Left;
                senderButton.ContextMenu.PlacementTarget = senderButton;
                senderButton.ContextMenu.IsOpen = true;
            }
        }

        private void HoldButtonOnClickToggle(object sender, RoutedEventArgs e)
        {
            HoldButton senderButton = sender as HoldButton;
            if (senderButton != null)
            {
                // Flips Checked; the menu handlers call this directly with null event arguments,
                // which it does not read.
                senderButton.Checked = !senderButton.Checked;
            }
        }

        private void MenuItemOnDawViewModel(DawPopoutViewModel menuItemCommandParameter)
        {
            DawUserKeyControlsWrapperViewModel localViewModel = this.DataContext as DawUserKeyControlsWrapperViewModel;
            if (localViewModel != null)
            {
                // The chosen DAW view model is stored before the flag is cleared, and the popouts
                // swap to the DAW controls.
                localViewModel.SelectedDawViewModel = menuItemCommandParameter;
                localViewModel.IsUserKeysSelected = false;
                this.DawControlPopout.Visibility = Visibility.Visible;
                this.UserKeysControlPopout.Visibility = Visibility.Collapsed;
            }


            // Toggling only an unchecked button means HoldButtonStyle always ends checked and an
            // already checked one is left alone; this runs even when the DataContext is not the
            // wrapper.
            if (this.HoldButtonStyle.Checked == false)
            {
                this.HoldButtonOnClickToggle(this.HoldButtonStyle, null);
            }
        }

        private void MenuItemOnUserKeysViewModel(UserKeyButtonsViewModel menuItemCommandParameter)
        {
            DawUserKeyControlsWrapperViewModel localViewModel = this.DataContext as DawUserKeyControlsWrapperViewModel;
            if (localViewModel != null)
            {
                localViewModel.IsUserKeysSelected = true;
                this.DawControlPopout.Visibility = Visibility.Collapsed;
                this.UserKeysControlPopout.Visibility = Visibility.Visible;
            }

            if (this.HoldButtonStyle.Checked == false)
            {
                this.HoldButtonOnClickToggle(this.HoldButtonStyle, null);
            }
        }


        private void DawUserKeysMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // A parameter of neither type, or a null one, does nothing.
                if (menuItem.CommandParameter is DawPopoutViewModel)
                {
                    this.MenuItemOnDawViewModel(menuItem.CommandParameter as DawPopoutViewModel);
                }
                else if (menuItem.CommandParameter is UserKeyButtonsViewModel)
                {
                    this.MenuItemOnUserKeysViewModel(menuItem.CommandParameter as UserKeyButtonsViewModel);
                }
            }
        }

        private void DawUserKeysMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            // With touch handling off the touch-up is ignored and the menu is not closed here.
            if (ProcessUtil.ShouldHandleTouchEvents == false)
            {
                return;
            }

            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                if (menuItem.CommandParameter is DawPopoutViewModel)
                {
                    this.MenuItemOnDawViewModel(menuItem.CommandParameter as DawPopoutViewModel);
                }
                else if (menuItem.CommandParameter is UserKeyButtonsViewModel)
                {
                    this.MenuItemOnUserKeysViewModel(menuItem.CommandParameter as UserKeyButtonsViewModel);
                }

                // The touch path closes the owning menu itself, and only when the item's parent is
                // a ContextMenu, so an item nested under another MenuItem leaves the menu open.
                ContextMenu contextMenu = menuItem.Parent as ContextMenu;
                if (contextMenu != null)
                {
                    contextMenu.IsOpen = false;
                }
            }
        }
    }
    
}
