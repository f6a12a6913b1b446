/*
 * Feeds the solo-bus default feed choice from context menus into the view model. A button press
 * toggles its context menu, anchored to the right of the button. A click on a menu item sends that
 * item's DataContext string to the A or B feed point through RequestSetValue. A touch-up closes
 * the menu first and only sets the value when ProcessUtil.ShouldHandleTouchEvents is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.DanteStageboxGUI;
using PRIRORA.NetworkTypes;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for SoloSetup.xaml
    /// </summary>
    public partial class SoloSetup : UserControl
    {
        public SoloSetup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bus A and bus B are the first two values of the PerMatrixChan range. Here they serve
        /// only as keys to tell the two buses apart.
        /// </summary>
        private static readonly int s_soloBusARegular = AssignerRegularityHelper.Min(AssignerRegularity.PerMatrixChan) + 0;
        private static readonly int s_soloBusBRegular = AssignerRegularityHelper.Min(AssignerRegularity.PerMatrixChan) + 1;

        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                button.ContextMenu.PlacementTarget = button;
                // Toggling means a second press on the same button closes the menu again.
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
            }
        }

        private void SetSoloBusDefaultFeedPoint(object sender, int soloBusRegular)
        {
            if (sender is MenuItem menuItem)
            {
                var vm = DataContext as SoloSetupViewModel;
                // If DataContext is not a SoloSetupViewModel, nothing is set. Any bus value other
                // than A's selects the B feed point.
                if (vm != null)
                {
                    (soloBusRegular == s_soloBusARegular ? vm.SoloADefaultFeedPoint : vm.SoloBDefaultFeedPoint).RequestSetValue((string)menuItem.DataContext);
                }
            }
        }
        private void SoloADefaultFeedSelectMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SetSoloBusDefaultFeedPoint(sender, s_soloBusARegular);
        }


        private void SoloBDefaultFeedSelectMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SetSoloBusDefaultFeedPoint(sender, s_soloBusBRegular);
        }


        private void SoloFeedSelectMenuItem_OnTouchUp(object sender, int soloBusRegular)
        {
            // The menu is closed before the touch check, so it closes even when the touch is not
            // handled.
            var contextMenu = sender is MenuItem menuItem ? GuiNavigation.FindParent<ContextMenu>(menuItem) : null;
            if (contextMenu != null)
            {
                contextMenu.IsOpen = false;
            }

            // With touch handling off, the touch-up only closes the menu and leaves the feed point
            // unchanged.
            if (!ProcessUtil.ShouldHandleTouchEvents) return;

            SetSoloBusDefaultFeedPoint(sender, soloBusRegular);
        }

        private void SoloAFeedSelectMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            SoloFeedSelectMenuItem_OnTouchUp(sender, s_soloBusARegular);
        }

        private void SoloBFeedSelectMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            SoloFeedSelectMenuItem_OnTouchUp(sender, s_soloBusBRegular);
        }

    }
}
