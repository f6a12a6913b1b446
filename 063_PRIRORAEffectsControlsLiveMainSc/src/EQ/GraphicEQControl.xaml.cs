/*
 * Code-behind for a control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.EQ
{
    public partial class GraphicEQControl
    {
        public GraphicEQControl()
        {
            InitializeComponent();
        }
    }
}
