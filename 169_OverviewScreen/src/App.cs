/*
 * Forwards the WPF startup event, together with the application object itself, to the single
 * OverviewScreenApp instance that each App creates when constructed.
 */
using System.Windows;

namespace OverviewScreen
{
    public partial class App : Application
    {
        readonly OverviewScreenApp overviewScreenApp =
            new OverviewScreenApp();

        OverviewScreenApp OverviewScreenApp
        {
            get
            {
                return overviewScreenApp;
            }
        }

        void AppStartup(object sender, StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);
        }
    }
}
