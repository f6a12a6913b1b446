/*
 * An Image subclass whose constructor only loads its XAML-defined settings.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    public partial class MadiBufferCardIconView : Image
    {
        public MadiBufferCardIconView()
        {
            InitializeComponent();
        }
    }
}
