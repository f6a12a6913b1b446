/*
 * Code-behind for a WPF user control whose constructor only loads its XAML through
 * InitializeComponent, so its layout and bindings are defined in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.Utils;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for MatricesUsageLevel.xaml
    /// </summary>
    public partial class MatricesUsageLevel : UserControl
    {
        public MatricesUsageLevel()
        {
            InitializeComponent();
        }
    }
}
