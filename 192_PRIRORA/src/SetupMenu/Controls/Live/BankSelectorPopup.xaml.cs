/*
 * Code-behind for a popup whose constructor only loads its markup-defined content; no logic is
 * added here.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.SetupMenu.ViewModels.Live;

namespace PRIRORA.SetupMenu.Controls.Live
{
    public partial class BankSelectorPopup
    {
        public BankSelectorPopup()
        {
            InitializeComponent();
        }
    }
}
