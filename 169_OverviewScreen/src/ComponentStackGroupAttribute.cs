/*
 * WPF Application class whose startup handler passes itself, the event sender and the startup
 * arguments to a privately owned MemoryQueueGroupAttribute, which performs the rest of application
 * startup.
 */
using System.Windows;

namespace OverviewScreen
{
    public partial class ComponentStackGroupAttribute : Application
    {
        private readonly MemoryQueueGroupAttribute overviewScreenApp = new MemoryQueueGroupAttribute();

        private MemoryQueueGroupAttribute OverviewScreenApp
        {
            get { return overviewScreenApp; }
        }

        public ComponentStackGroupAttribute()
            : base()
        {
        }

        private void AppStartup(object sender, StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);
        }
    }
}
