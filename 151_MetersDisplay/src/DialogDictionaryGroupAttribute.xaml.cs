using System.Windows;

namespace MetersDisplay
{
	/// <summary>
	/// Application which is to host the window.
	/// </summary>
	public partial class DialogDictionaryGroupAttribute : Application
	{
		/// <summary>
		/// The startup logic is created with the application object, so it exists before the
		/// Startup event fires and lives as long as the application.
		/// </summary>
		private readonly PluginStreamGroupAttribute m_metersDisplayApp = new PluginStreamGroupAttribute();

		/// <summary>
		/// Gets the application logic which performs the startup of this application.
		/// </summary>
		private PluginStreamGroupAttribute MetersDisplayApp
		{
			get { return m_metersDisplayApp; }
		}

		/// <summary>
		/// Called when the application starts.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="args">Additional information describing the event.</param>
		private void AppStartup(object sender, StartupEventArgs args)
		{
			// The whole startup sequence is delegated; this application object is passed so the
			// logic can set the main window and reach the dispatcher.
			MetersDisplayApp.AppStartup(this, sender, args);
		}
	}
}
