/*
 * Application class that creates one GroupSetOutlineAttribute helper for its whole lifetime and
 * forwards its startup event to it, passing itself along with the sender and arguments.
 */
using PRIRORA.GUICommon;
using System.Windows;

namespace OverviewScreen
{
    public partial class DatabaseListOutlineAttribute : Application
    {
        readonly GroupSetOutlineAttribute _overviewScreenApp = new GroupSetOutlineAttribute();

        public DatabaseListOutlineAttribute()
        {            
        }

        GroupSetOutlineAttribute OverviewScreenApp { get { return _overviewScreenApp; } }

        void AppStartup(object sender, StartupEventArgs args) { OverviewScreenApp.AppStartup(this, sender, args); }
    }
}
