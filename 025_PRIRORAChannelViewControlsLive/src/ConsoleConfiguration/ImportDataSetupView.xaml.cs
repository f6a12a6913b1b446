/*
 * Code-behind for a user control that, each time it is loaded, passes its rendered width to an
 * ImportDataSetupViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ConfigImportExport.ViewModels;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for ImportDataSetupView.xaml
    /// </summary>
    public partial class ImportDataSetupView : UserControl
    {
        public ImportDataSetupView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var dataContext = DataContext as ImportDataSetupViewModel;
            // Skipped for any other or null data context; only the width at Loaded time, after
            // layout, is passed, not later resizes.
            if (dataContext != null)
            {
                dataContext.UIWidth = ActualWidth;
            }
        }
    }
}
