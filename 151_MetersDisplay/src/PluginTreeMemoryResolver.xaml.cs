using PRIRORA.RalneRen.AppInit;
using System;
namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static readonly LiveMetersDisplayApp s_liveMetersDisplayApp = new LiveMetersDisplayApp();

        /// <summary>
        /// Hands startup to the static LiveMetersDisplayApp, which runs the whole init sequence.
        /// </summary>
        private void AppStartup(object sender, System.Windows.StartupEventArgs e)
        {
            s_liveMetersDisplayApp.AppStartup(this, sender, e);
        }

        /// <summary>
        /// This event will be invoked when the Initial Assignments must be made
        /// </summary>
        public static event EventHandler OnMakeInitialAssignments;
        /// <summary>
        /// Raises OnMakeInitialAssignments. Subscribers unsubscribe themselves, so a repeated call
        /// assigns nothing twice.
        /// </summary>
        internal void JoinDirectory()
        {
            OnMakeInitialAssignments?.Invoke(this, EventArgs.Empty);
        }
    }
}
