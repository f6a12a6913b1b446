/*
 * Code-behind that only builds the connectivity status control from its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for ConnectivityStatusControl.xaml
    /// </summary>
    public partial class ConnectivityStatusControl : UserControl
    {
        public ConnectivityStatusControl()
        {
            InitializeComponent();
        }
    }
}
