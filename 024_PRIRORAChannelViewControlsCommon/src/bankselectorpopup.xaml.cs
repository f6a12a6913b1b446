using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIUtils.HelperClasses;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for BankSelectorPopup.xaml
    /// </summary>
    public partial class BankSelectorPopup : UserControl
    {
        /// <summary>
        /// Popup content for choosing the active layer bank; key handling below swallows keys
        /// rejected by the shared checker.
        /// </summary>
        public BankSelectorPopup()
        {
            this.InitializeComponent();
        }

        //prevent keys being pressed when popup is opened
        //but not capable of handling text input from e.g. onscreen keyboard
        protected override void OnKeyDown(KeyEventArgs e)
        {
            PreventKeysWhilePopupOpen(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            PreventKeysWhilePopupOpen(e);
        }

        /// <summary>
        /// Shared by both the tunnelling and bubbling key handlers, so a rejected key is stopped
        /// before children see it.
        /// </summary>
        private void PreventKeysWhilePopupOpen(KeyEventArgs e)
        {
            if ((KeyPressedChecker.KeyIsInvalid(e)))
            {
                // Marking the event handled stops further routing of the rejected key.
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
