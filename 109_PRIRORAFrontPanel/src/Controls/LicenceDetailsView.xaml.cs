/*
 * Forwards each licence button click in this control to the LicenceDetailsViewModel held in its
 * DataContext, which does the actual export, import and delete work. Every handler converts the
 * DataContext with "as" and calls through "?.", so when the DataContext is null or of another type
 * the click does nothing. The control itself keeps no state.
 */
namespace PRIRORA.FrontPanel.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ViewModel.Licence;

    /// <summary>
    /// Interaction logic for LicenceDetailsView.xaml
    /// </summary>
    public partial class LicenceDetailsView : UserControl
    {
        public LicenceDetailsView()
        {
            // Loads the XAML markup and connects the click handlers named in it to the methods
            // below.
            InitializeComponent();
        }

        /// <summary>
        /// The control does not refresh anything after the call returns, so any change to what is
        /// shown has to come from the view model.
        /// </summary>
        private void ExportButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LicenceDetailsViewModel)?.ExportLicenceDetails();
        }

        private void ImportLicenceButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LicenceDetailsViewModel)?.ImportLicenceDetails();
        }

        private void ExportConsoleIdButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LicenceDetailsViewModel)?.ExportConsoleId();
        }

        private void DeleteExpiredLicencesButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LicenceDetailsViewModel)?.DeleteExpiredLicences();
        }

        private void DeleteInvalidLicencesButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LicenceDetailsViewModel)?.DeleteInvalidLicences();
        }
    }
}
