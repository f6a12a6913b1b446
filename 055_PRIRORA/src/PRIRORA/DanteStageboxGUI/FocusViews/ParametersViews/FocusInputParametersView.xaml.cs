/*
 * Code-behind that loads the input parameters markup and, on each click of the show-gain button,
 * inverts that button's Checked flag, so repeated clicks alternate between on and off.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for FocusInputParametersView.xaml
    /// </summary>
    public partial class FocusInputParametersView : UserControl
    {
        public FocusInputParametersView()
        {
            InitializeComponent();
        }

        private void ShowGainButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowGainButton.Checked = !ShowGainButton.Checked;
        }
    }
}
