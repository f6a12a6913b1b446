/*
 * Hands the WPF startup event, together with this application object, to one WpfApp instance that
 * runs the whole startup sequence.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace MetersDisplay
{
	public partial class App : Application
	{
		private readonly WpfApp metersDisplayApp = new WpfApp();

		private WpfApp MetersDisplayApp
		{
			get
			{
				return metersDisplayApp;
			}
		}

		private void AppStartup(object sender, StartupEventArgs args)
		{
			MetersDisplayApp.AppStartup(this, sender, args);
		}
	}
}
