/*
 * Side-bar user control whose only behaviour beyond loading its XAML is closing its bank selector
 * popout on request.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ChannelView.ViewModels.Common;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for ChannelViewSideBar.xaml
    /// </summary>
    public partial class ChannelViewSideBar : UserControl
    {
        public ChannelViewSideBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes popouts by calling CloseBankSelector on BankSelector, the only popout this method
        /// touches.
        /// </summary>
        public void ClosePopouts()
        {
            BankSelector.CloseBankSelector();
        }
    }
}
