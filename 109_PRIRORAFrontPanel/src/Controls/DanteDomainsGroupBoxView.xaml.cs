/*
 * Code-behind for a group box that lets the user pick a domain from a drop-down menu and mirrors
 * text typed into a text box into a password box. The button's Checked state drives the context
 * menu: a click flips it, checking it opens the menu to the button's left, unchecking it closes
 * the menu, and closing the menu clears it again. Choosing an item by click, or by touch when
 * ProcessUtil.ShouldHandleTouchEvents is true, passes the item's string DataContext to the view
 * model and closes the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for DanteDomainsGroupBoxView.xaml
    /// </summary>
    public partial class DanteDomainsGroupBoxView : GroupBox
    {
        #region Constructors 

        public DanteDomainsGroupBoxView()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        private void UserPassword_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler is attached to the PriroraTextBox, so the original source is that box;
            // the typed text is mirrored into the PasswordBox on every change.
            var box = e.OriginalSource as TextBox;
            m_passwordBox.Password = box.Text;
        }
        private void DomainButton_OnClick(object sender, RoutedEventArgs e)
        {
            DomainButton.Checked = !DomainButton.Checked;
        }

        private void DomainButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (DomainButton.Checked)
            {
                // Target and placement are set before the menu opens, so it appears beside this
                // button.
                DomainButton.ContextMenu.PlacementTarget = DomainButton;
                DomainButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                DomainButton.ContextMenu.IsOpen = true;
            }
            else
            {
                DomainButton.ContextMenu.IsOpen = false;
            }
        }

        private void DomainButtonContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            // However the menu closes, the toggle is cleared, so the button's state matches the
            // closed menu.
            DomainButton.Checked = false;
        }

        private void DomainButtonContextMenu_OnClick(object sender, RoutedEventArgs e)
        {
            HandlePressOnDropDownItem(sender as PriroraButton);
        }

        private void DomainButtonContextMenu_OnTouchUp(object sender, TouchEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            HandlePressOnDropDownItem(sender as PriroraButton);
        }

        private void HandlePressOnDropDownItem(PriroraButton dropDownItem)
        {
            if (dropDownItem == null)
                return;

            var viewModel = this.DataContext as DanteDomainsViewModel;
            if (viewModel == null)
                return;

            // Each menu item carries its domain name as its DataContext, and a null name leaves
            // the selection unchanged.
            string text = (string) dropDownItem.DataContext;
            if (text == null)
                return;

            viewModel.RequestSetSelectedDomain(text);
            // The menu is closed once the selected domain has been passed to the view model.
            DomainButton.ContextMenu.IsOpen = false;
        }
        #endregion
    }
}
