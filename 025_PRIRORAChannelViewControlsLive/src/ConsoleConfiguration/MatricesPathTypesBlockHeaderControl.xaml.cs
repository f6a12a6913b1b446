/*
 * Code-behind for a header control that only loads its XAML content, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for MatricesPathTypesBlockHeaderControl.xaml
    /// </summary>
    public partial class MatricesPathTypesBlockHeaderControl : UserControl
    {
        public MatricesPathTypesBlockHeaderControl()
        {
            InitializeComponent();
        }
    }
}
