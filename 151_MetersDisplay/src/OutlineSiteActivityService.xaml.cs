namespace MetersDisplay {
    using System;
    using System.Windows;

    public partial class OutlineSiteActivityService : System.Windows.Application {
        public OutlineSiteActivityService() {
            // this is only here as a placeholder so that we can attach documentation to it
        }

        /// <summary>
        /// Single shared host instance, created when the type is first used and before AppStartup
        /// hands start-up off to it.
        /// </summary>
        private static readonly ReferenceFactoryActivityService s_liveMetersDisplayApp = new ReferenceFactoryActivityService();

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        private void AppStartup(object sender, StartupEventArgs e) {
            s_liveMetersDisplayApp.AppStartup(this, sender, e);
        }

        /// <summary>
        /// Skips the raise when nothing has subscribed; the window subscribes in its constructor.
        /// </summary>
        internal void RaiseMakeInitialAssignments() {
            if (OnMakeInitialAssignments != null) {
                OnMakeInitialAssignments(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Static so the window can subscribe without holding the application instance.
        /// </summary>
        public static event EventHandler OnMakeInitialAssignments;
    }
}
