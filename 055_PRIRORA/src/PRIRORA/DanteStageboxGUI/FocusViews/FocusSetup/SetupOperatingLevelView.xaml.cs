namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
    using System.Windows;
    using System.Windows.Controls;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.WpfCustomControls;
    using PRIRORA.TempestUtils;

    /// <summary>
    /// Interaction logic for SetupOperatingLevelView.xaml.
    /// </summary>
    public partial class SetupOperatingLevelView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetupOperatingLevelView"/> class.
        /// </summary>
        public SetupOperatingLevelView()
        {
            this.InitializeComponent();
        }

        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            // Unlike OwnershipView, this assumes the button always has a ContextMenu.
            var button = sender as Button;
            if (button != null)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
            }
        }

        private IOperatingLevel OperatingLevelViewModel
        {
            get { return this.DataContext as IOperatingLevel; }
        }

        #region ContextMenu Methods used for Shared Option
        /// <summary>
        /// Control handler when a menu item is touched. Entry point for both mouse and touch screen usage.
        /// </summary>
        /// <param name="sender">object that called the event</param>
        /// <param name="e">instance containing event data</param>
        private void OperatingLevelMenuItem_OnTouchUp(object sender, System.Windows.Input.InputEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // The search is passed a limit of 1, the menu item's immediate context menu.
            var contextMenu = menuItem?.FindVisualParent<ContextMenu>(1);
            if (contextMenu != null)
            {
                contextMenu.IsOpen = false;
            }

            // The menu closes on every touch-up, but the level is only set when touch handling is
            // enabled, so a touch that also raises Click does not set it twice.
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            this.SetOperatingLevel(menuItem);
        }

        /// <summary>
        /// Control handler when a menu item is LeftClicked. Entry point for both mouse and touch screen usage.
        /// </summary>
        /// <param name="sender">object that called the event</param>
        /// <param name="e">instance containing event data</param>
        private void OperatingLevelMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.SetOperatingLevel(sender as MenuItem);
        }

        /// <summary>
        /// Method that takes in the menu item that was interacted with and then calls the SetOperatingLevel with the
        /// int from the DataContext.
        /// </summary>
        /// <param name="menuItem"><see cref="MenuItem"/> element of the operating level</param>
        private void SetOperatingLevel(MenuItem menuItem)
        {
            if (menuItem != null)
            {
                // Each menu item's DataContext must be a boxed int operating level; any other type
                // makes this cast throw.
                this.SetOperatingLevel((int)menuItem.DataContext);
            }
        }

        /// <summary>
        /// Method that takes in a <see cref="int"/> value and then calls the RequestSetValue function on it.
        /// </summary>
        /// <param name="value">new operating level</param>
        private void SetOperatingLevel(int value)
        {
            // With no IOperatingLevel DataContext, the selection is dropped without error.
            var viewModel = this.OperatingLevelViewModel;
            if (viewModel != null)
            {
                // Only requests the change; the displayed level follows whatever value the view
                // model reports back.
                viewModel.Value.RequestSetValue(value);
            }
        }
        #endregion
    }
}
