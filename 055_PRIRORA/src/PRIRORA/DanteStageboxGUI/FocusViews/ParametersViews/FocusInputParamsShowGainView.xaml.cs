/*
 * Code-behind that only loads the show-gain input parameters markup and adds no behaviour of its
 * own.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for FocusInputParamsShowGainView.xaml
    /// </summary>
    public partial class FocusInputParamsShowGainView : UserControl
    {
        public FocusInputParamsShowGainView()
        {
            this.InitializeComponent();
        }
    }
}
