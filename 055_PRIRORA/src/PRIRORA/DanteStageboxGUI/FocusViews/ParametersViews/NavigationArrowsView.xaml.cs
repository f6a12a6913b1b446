/*
 * Code-behind that only loads the navigation arrows markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for NavigationArrowsView.xaml
    /// </summary>
    public partial class NavigationArrowsView : UserControl
    {
        public NavigationArrowsView()
        {
            InitializeComponent();
        }
    }
}
