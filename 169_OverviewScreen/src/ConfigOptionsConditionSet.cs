/*
 * Handles the WPF application's Startup event by passing itself, the sender and the event
 * arguments to one AddinQueueConditionSet created with this object.
 */
using System.Windows;

namespace OverviewScreen
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class ConfigOptionsConditionSet
    {
        private readonly AddinQueueConditionSet overviewScreenApp = new AddinQueueConditionSet();

        private AddinQueueConditionSet OverviewScreenApp => overviewScreenApp;        

        private void AppStartup(object sender, StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);   
        }        
    }
}
