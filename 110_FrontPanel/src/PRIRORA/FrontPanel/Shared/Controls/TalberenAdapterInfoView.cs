/*
 * Lets the user pick a network adapter from the dictionary bound to AvailableAdapters. Clicking
 * the select button builds a new touch context menu to the right of the button, with one item per
 * entry that shows the value and is tagged with the key. Choosing an item passes that key to
 * DoSelectAdapter on the control's DataContext when it is a NetworkAdapterSelectionViewModel;
 * otherwise the choice is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Controls.ES3;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    public partial class TalberenAdapterInfoView : UserControl
    {

        public TalberenAdapterInfoView()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Registered without default metadata, so the value stays null until it is bound or set;
        /// the click handler treats null and empty alike.
        /// </summary>
        public static readonly DependencyProperty AvailableAdaptersProperty =
            DependencyProperty.Register("AvailableAdapters", typeof(Dictionary<string, string>), typeof(TalberenAdapterInfoView));

        public Dictionary<string, string> AvailableAdapters
        {
            get { return (Dictionary<string, string>)GetValue(AvailableAdaptersProperty); }
            set { SetValue(AvailableAdaptersProperty, value); }
        }

        #endregion

        /// <summary>
        /// Each click builds a new menu and assigns it to the button, so IsOpen starts false and
        /// the toggle below opens it.
        /// </summary>
        private void SelectAdapterButton_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;

            // Opens no menu when the sender is not a PriroraButton or there are no adapters to
            // offer.
            if (button == null || (AvailableAdapters == null || !AvailableAdapters.Any())) return;

            var menu = new PRIRORA.WpfCustomControls.TouchContextMenu() { PlacementTarget = button, Placement = System.Windows.Controls.Primitives.PlacementMode.Right };

            foreach (var kvp in AvailableAdapters)
            {
                // Tag carries the dictionary key that MenuItemOnClick hands to the view model, and
                // Header shows the value.
                var menuItem = new MenuItem() { Header = kvp.Value, Tag = kvp.Key };
                menuItem.Click += MenuItemOnClick;
                if (PRIRORA.TempestUtils.ProcessUtil.ShouldHandleTouchEvents)
                    menuItem.TouchUp += MenuItemOnClick;
                menu.Items.Add(menuItem);
            }

            ((FrameworkElement)button).ContextMenu = (System.Windows.Controls.ContextMenu)menu;
            ((FrameworkElement)button).ContextMenu.IsOpen = !((FrameworkElement)button).ContextMenu.IsOpen;
        }

        /// <summary>
        /// Does nothing unless the sender is a MenuItem and the DataContext is a
        /// NetworkAdapterSelectionViewModel.
        /// </summary>
        private void MenuItemOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var dataContext = DataContext;
            var menuItem = sender as MenuItem;

            if (menuItem != null
                && dataContext != null)
            {
                var viewModel = DataContext as NetworkAdapterSelectionViewModel;
                if (viewModel != null)
                {
                    viewModel.DoSelectAdapter(menuItem.Tag);
                }
            }
        }

    }
}
