/*
 * Routes application startup to a helper: the handler passes itself, the sender and the startup
 * arguments to one helper instance that is created with this object and never replaced.
 */
using System.Windows;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class StoreInvokerDriveConverter
    {
        private readonly TemplateOptionsDriveConverter _overviewScreenApp = new TemplateOptionsDriveConverter();

        private TemplateOptionsDriveConverter OverviewScreenApp => _overviewScreenApp;

        private void AppStartup(object sender, StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);
        }

    }
}
