/*
 * An Image subclass whose constructor only calls InitializeComponent to apply its XAML-defined
 * properties.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    public partial class SingleBlacklightVerticalPortIconView : Image
    {
        public SingleBlacklightVerticalPortIconView()
        {
            InitializeComponent();
        }        
    }
}
