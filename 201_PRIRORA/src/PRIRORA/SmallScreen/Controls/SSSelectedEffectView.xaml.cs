/*
 * ContentControl code-behind that only builds its XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    public partial class SSSelectedEffectView : ContentControl
    {
        public SSSelectedEffectView()
        {
            InitializeComponent();
        }
    }
}
