using System.Windows;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Handles sending the app through the initialization sequence.
        /// </summary>
        private readonly MetersDisplayApp m_MetersDisplayApp = new MetersDisplayApp();

        private MetersDisplayApp MetersDisplayApp
        {
            get { return m_MetersDisplayApp; }
        }

        /// <summary>
        /// Forwards the WPF startup event so the whole initialization sequence runs from
        /// MetersDisplayApp rather than from this class.
        /// </summary>
        private void AppStartup(object sender, StartupEventArgs e)
        {
            MetersDisplayApp.AppStartup(this, sender, e);
        }
    }
}
