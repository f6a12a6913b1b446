/*
 * Forwards the WPF startup event to a single MetersDisplayApp instance created with the
 * application object, passing the application along.
 */
namespace MetersDisplay
{
    public partial class App : System.Windows.Application
    {
        private readonly MetersDisplayApp metersDisplayApp = new MetersDisplayApp();
        private MetersDisplayApp MetersDisplayApp => metersDisplayApp;

        private void AppStartup(object sender, System.Windows.StartupEventArgs args)
        {
            MetersDisplayApp.AppStartup(this, sender, args);
        }
    }
}
