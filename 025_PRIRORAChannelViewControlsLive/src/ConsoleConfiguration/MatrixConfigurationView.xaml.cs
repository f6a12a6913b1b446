/*
 * Code-behind for a matrix configuration view that only loads its XAML content and holds no state.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for MatrixConfigurationView.xaml
    /// </summary>
    public partial class MatrixConfigurationView : UserControl
    {
        public MatrixConfigurationView()
        {
            InitializeComponent();
        }
    }
}
