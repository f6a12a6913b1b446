/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for DynamicsContextView.xaml
    /// </summary>
    public partial class DynamicsContextView : UserControl
    {
        public DynamicsContextView()
        {
            InitializeComponent();
        }
    }
}
