using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.UtilsLib;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A button that opens its context menu to pick a value. A click toggles Checked, and Checked
    /// opens the menu at the button or closes it; a menu closed elsewhere unchecks the button. Its
    /// views' menus send the items' Click and TouchUp and the menu's Closed here, and a derived
    /// button takes the picked item in SelectValueFromMenuItem.
    /// </summary>
    public class PriroraContextMenuButton : PriroraButton
    {
        public PriroraContextMenuButton()
        {
            DataContextChanged += OnDataContextChanged;
            Click += OnClick;
        }

        /// <summary>
        /// Takes the value of the menu item the user picked; the base takes none.
        /// </summary>
        protected virtual void SelectValueFromMenuItem(MenuItem menuItem)
        {
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);
            if (ContextMenu == null)
                return;

            if (Checked)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.IsOpen = true;
            }
            else
            {
                ContextMenu.IsOpen = false;
            }
        }

        protected void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            Checked = false;
        }

        protected void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFrom(sender as MenuItem);
        }

        protected void ContextMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            // Touch is taken here only where the process handles touch events itself; elsewhere
            // the touch arrives as a Click.
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            SelectFrom(sender as MenuItem);
        }

        private void SelectFrom(MenuItem menuItem)
        {
            if (menuItem != null)
                SelectValueFromMenuItem(menuItem);
            Checked = false;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The menu's items bind to the same view model as the button.
            if (ContextMenu != null)
                ContextMenu.DataContext = DataContext;
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            Checked = !Checked;
        }
    }
}
