/*
 * Code-behind for a user control that only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for AuxNumPanel.xaml
    /// </summary>
    public partial class AuxNumPanel : UserControl
    {
        public AuxNumPanel()
        {
            InitializeComponent();
        }
    }
}
