using System;
using System.Windows;
using SmallScreen;

namespace PRIRORA.SmallScreen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Public Events

        /// <summary>
        /// Static, so handlers stay subscribed for the process lifetime unless they unsubscribe.
        /// </summary>
        public static event EventHandler OnMakeInitialAssignments;

        #endregion

        // Core implementation of SmallScreen behaviour split out from the class hierarchy
        private readonly SmallScreenApp smallScreenApp = new SmallScreenApp();

        #region Properties

        private SmallScreenApp SmallScreenApp
        {
            get { return smallScreenApp; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This is needed so that MakeInitialAssignments can be seen by SmallScreenApp.
        /// </summary>
        internal void MakeInitialAssignments()
        {
            // The null-conditional call does nothing when there are no subscribers.
            OnMakeInitialAssignments?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Event Handlers

        private void AppStartup(object sender, StartupEventArgs e)
        {
            // All start-up work is delegated to SmallScreenApp.
            SmallScreenApp.AppStartup(this, sender, e);
        }

        #endregion
    }
}
