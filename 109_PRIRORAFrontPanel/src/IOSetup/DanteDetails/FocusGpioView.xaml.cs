/*
 * Handles the focused device's GPIO section. It has two parts: a context menu of batch ownership
 * commands for GPOs, and a content control that shows ownership details for the GPO item last
 * touched or clicked. The ownership target is read from DataContext each time, and changing the
 * section's data context empties the details panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    public partial class FocusGpioView : UserControl
    {
        public FocusGpioView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button is taken from OriginalSource, the element that first raised the routed event.
        /// The menu toggles open or closed to the left of it.
        /// </summary>
        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;

            if (button != null)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
            }
        }

        /// <summary>
        /// CommandParameter must be an OwnershipBatchOption, since the unboxing cast throws for any
        /// other value. Each of the three options presses the matching GPO command, and any other
        /// enum value does nothing.
        /// </summary>
        private void GPO_OwnershipMenuItem_OnInput(object sender)
        {
            MenuItem item = sender as MenuItem;

            IOwnable ownable = this.DataContext as IOwnable;

            // If DataContext is IOwnable, its Ownership object must provide the GPO commands.
            // Otherwise DataContext itself is tried.
            IHasOwnershipGpos gpos = ownable != null ? ownable.Ownership as IHasOwnershipGpos : this.DataContext as IHasOwnershipGpos;

            if ( item != null && gpos != null )
            {
                switch ((OwnershipBatchOption) item.CommandParameter )
                {
                    case OwnershipBatchOption.OwnAll:
                        gpos.OwnAllUnownedGpos.SendPress();
                        break;
                    case OwnershipBatchOption.TakeAll:
                        gpos.OwnOrTakeAllGpos.SendPress();
                        break;
                    case OwnershipBatchOption.ReleaseAll:
                        gpos.ReleaseAllOwnedGpos.SendPress();
                        break;
                }
            }
        }

        private void GPO_OwnershipMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            GPO_OwnershipMenuItem_OnInput(sender);
        }

        /// <summary>
        /// The touch path also closes the owning ContextMenu after running the command.
        /// </summary>
        private void GPO_OwnershipMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            GPO_OwnershipMenuItem_OnInput(sender);
            
            // close top menu
            if (sender is MenuItem item)
            {
                ContextMenu menu = item.FindVisualParent<ContextMenu>();
                if (menu != null)
                {
                    menu.IsOpen = false;
                }
            }
        }

        private void GPO_Section_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clears the details panel so it does not keep showing an item from the previous data
            // context.
            GpoOwnershipInfoContentControl.Content = null;
        }

        private void Gpo_Item_OnTouchDown(object sender, TouchEventArgs e)
        {
            var touchTarget = sender as FrameworkElement;
            // The touch and mouse paths both show the pressed item's DataContext in the details
            // panel.
            if (touchTarget != null)
                GpoOwnershipInfoContentControl.Content = touchTarget.DataContext;
        }

        private void GPO_Item_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mouseTarget = sender as FrameworkElement;
            if (mouseTarget != null)
                GpoOwnershipInfoContentControl.Content = mouseTarget.DataContext;
        }
    }
}
