/*
 * A ContentControl subclass whose code-behind only loads its XAML markup in the constructor.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class MultiDeviceSelectorAndIconView : ContentControl
    {
        public MultiDeviceSelectorAndIconView()
        {
            InitializeComponent();
        }        
    }
}
