/*
 * Image-derived icon with no logic of its own; construction loads the XAML that supplies its
 * picture.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for GroupedMadiBufferCardIconView.xaml
    /// </summary>
    public partial class GroupedMadiBufferCardIconView : Image
    {
        public GroupedMadiBufferCardIconView()
        {
            InitializeComponent();
        }
    }
}
