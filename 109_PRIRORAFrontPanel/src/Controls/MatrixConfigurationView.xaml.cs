/*
 * Code-behind that only loads the view's XAML content and adds no logic.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    public partial class MatrixConfigurationView : UserControl
    {
        public MatrixConfigurationView()
        {
            InitializeComponent();
        }
    }
}
