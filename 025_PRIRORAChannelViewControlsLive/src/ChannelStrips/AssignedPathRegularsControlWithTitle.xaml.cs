/*
 * Code-behind for the titled variant of the assigned-items control; it only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for AssignedPathRegularsControlWithTitle.xaml
    /// </summary>
    public partial class AssignedPathRegularsControlWithTitle
    {
        public AssignedPathRegularsControlWithTitle()
        {
            InitializeComponent();
        }
    }
}
