/*
 * Code-behind that only loads the gain compensation calibration markup and adds no behaviour of
 * its own.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for GainCompensationCalibrationView.xaml
    /// </summary>
    public partial class GainCompensationCalibrationView : UserControl
    {
        public GainCompensationCalibrationView()
        {
            InitializeComponent();
        }
    }
}
