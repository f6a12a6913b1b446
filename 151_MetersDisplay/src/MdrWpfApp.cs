/*
 * The WPF Application that owns one App instance, created when its field is initialised. It passes
 * the startup event, with itself as the application, on to App.AppStartup.
 */
using System.Windows;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class MdrWpfApp : Application
    {
        private readonly App mMetersDisplayApp = new App();

        private App MetersDisplayApp
        {
            get
            {
                return mMetersDisplayApp;
            }
        }

        private void AppStartup(object sender, StartupEventArgs args)
        {
            MetersDisplayApp.AppStartup(this, sender, args);
        }
    }
}
