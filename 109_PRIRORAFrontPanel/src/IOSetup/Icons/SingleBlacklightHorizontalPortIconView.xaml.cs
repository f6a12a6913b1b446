/*
 * An Image subclass whose code-behind does nothing beyond loading its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    public partial class SingleBlacklightHorizontalPortIconView : Image
    {
        public SingleBlacklightHorizontalPortIconView()
        {
            InitializeComponent();
        }
    }
}
