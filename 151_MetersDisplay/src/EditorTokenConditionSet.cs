/*
 * WPF application whose startup handler passes itself, the sender and the startup arguments to a
 * `PageContextConditionSet`, which runs the display's initialisation.
 */
using System.Windows;

namespace MetersDisplay
{
    public partial class EditorTokenConditionSet : Application
    {
        #region Object Model
        private readonly PageContextConditionSet metersDisplayApp = new PageContextConditionSet();

        private PageContextConditionSet MetersDisplayApp { get { return metersDisplayApp; } }
        #endregion // Object Model

        #region Event Handlers
        private void AppStartup(object sender, StartupEventArgs args)
        {
            MetersDisplayApp.AppStartup(this, sender, args);
        }
        #endregion // Event Handlers
    }
}
