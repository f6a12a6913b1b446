/*
 * WPF application class that owns one bootstrap instance, created along with it, and forwards the
 * Startup event to it, passing itself as the application.
 */
using System.Windows;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class StreamHelperDriveConverter : Application
    {
        private readonly DockingPaneResolverDriveConverter metersDisplayApp = new DockingPaneResolverDriveConverter();

        public StreamHelperDriveConverter()
        {

        }

        private DockingPaneResolverDriveConverter MetersDisplayApp => metersDisplayApp;

        private void AppStartup(object sender, StartupEventArgs args)
        {
            // All startup work is handed to the bootstrap.
            MetersDisplayApp.AppStartup(this, sender, args);
        }
    }
}
