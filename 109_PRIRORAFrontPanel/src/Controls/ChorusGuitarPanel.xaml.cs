/*
 * Code-behind whose constructor just loads the panel's XAML through InitializeComponent; there is
 * no other code.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChorusGuitarPanel.xaml
    /// </summary>
    public partial class ChorusGuitarPanel : UserControl
    {
        public ChorusGuitarPanel()
        {
            InitializeComponent();
        }
    }
}
