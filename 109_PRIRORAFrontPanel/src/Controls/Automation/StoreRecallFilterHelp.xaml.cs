/*
 * Code-behind for a help control that only loads its XAML content and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    /// <summary>
    /// Interaction logic for StoreRecallFilterHelp.xaml
    /// </summary>
    public partial class StoreRecallFilterHelp : UserControl
    {
        public StoreRecallFilterHelp()
        {
            InitializeComponent();
        }
    }
}
