/*
 * Forwards the application's startup event, together with this App instance, to the one
 * MetersDisplayApp that the App creates, which carries out the startup work.
 */
using System.Windows;

namespace MetersDisplay
{
    public partial class App
    {
        private readonly MetersDisplayApp metersDisplayApp = new MetersDisplayApp();

        private MetersDisplayApp MetersDisplayApp
        {
            get { return metersDisplayApp; }
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void AppStartup(object sender, StartupEventArgs args)
        {
            MetersDisplayApp.AppStartup(this, sender, args);
        }
    }
}
