/*
 * A WPF application class that passes startup to one static app instance and lets that app raise
 * OnMakeInitialAssignments through DisconnectNetwork.
 */
using System.CodeDom.Compiler;
using System.Windows;

namespace OverviewScreen
{
    public partial class EditorTypeConditionInfo : Application
    {
        private static readonly BookmarkQueueConditionInfo s_overviewScreenApp = new BookmarkQueueConditionInfo();
        public static event System.EventHandler OnMakeInitialAssignments;

        private void AppStartup(object sender, StartupEventArgs e)
        {
            s_overviewScreenApp.AppStartup(this, sender, e);
        }

        internal void DisconnectNetwork()
        {
            // With no subscribers, nothing is raised.
            if (OnMakeInitialAssignments != null)
                OnMakeInitialAssignments(this, System.EventArgs.Empty);
        }
    }
}
