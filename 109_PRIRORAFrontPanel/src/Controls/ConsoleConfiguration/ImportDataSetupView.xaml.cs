/*
 * Code-behind for an import setup view that, once loaded, copies its rendered width into the
 * ImportDataSetupViewModel held as its DataContext. Any other DataContext is left untouched.
 */
using System.Windows;
using System.Windows.Controls;
using ConfigImportExport.ViewModels;

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for ConsoleConfigData Import User Control
    /// </summary>
    public partial class ImportDataSetupView : UserControl
    {
        public ImportDataSetupView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs on Loaded because ActualWidth is zero before the first layout pass. Later size
        /// changes are not passed on here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ImportDataSetupViewModel viewModel = DataContext as ImportDataSetupViewModel;
            if (viewModel != null) viewModel.UIWidth = ActualWidth;
        }
    }
}
