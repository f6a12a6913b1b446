/*
 * WPF user control whose one handler hands a button click to that button's view model.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for ParamEqControl.xaml
    /// </summary>
    public partial class ParamEqControl : UserControl
    {
        public ParamEqControl()
        {
            InitializeComponent();
        }

        private void ClickHandler(object sender, RoutedEventArgs e)
        {
            // A sender that is not a PriroraButton, or a DataContext of another type, leaves vm
            // null and the click does nothing.
            PriroraButton button = sender as PriroraButton;
            FilterTypeButtonVm vm = button?.DataContext as FilterTypeButtonVm;
            vm?.Cycle();
        }
    }
}
