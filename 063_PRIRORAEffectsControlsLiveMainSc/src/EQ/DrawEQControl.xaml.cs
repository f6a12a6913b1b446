/*
 * Code-behind that only loads the XAML-defined content, with no handlers.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.EQ
{
    public partial class DrawEQControl
    {
        public DrawEQControl()
        {
            InitializeComponent();
        }
    }
}
