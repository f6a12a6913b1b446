/*
 * Code-behind for a bus control whose lock button is toggled on every click by inverting its
 * current Checked value.
 */
using System.Windows;

using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for BusControl.xaml
    /// </summary>
    public partial class BusControl
    {
        public BusControl()
        {
            InitializeComponent();
        }

        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            BusLockButton.Checked = !BusLockButton.Checked;
        }
    }
}
