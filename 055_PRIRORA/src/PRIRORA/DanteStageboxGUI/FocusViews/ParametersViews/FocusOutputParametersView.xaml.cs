/*
 * Code-behind that only loads the output parameters markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for FocusOutputParametersView.xaml
    /// </summary>
    public partial class FocusOutputParametersView : UserControl
    {
        public FocusOutputParametersView()
        {
            InitializeComponent();
        }
    }
}
