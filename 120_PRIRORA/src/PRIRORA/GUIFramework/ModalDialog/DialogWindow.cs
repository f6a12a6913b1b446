/*
 * Base window for the dialogs: on load it creates a VanishMouseOnIdle for itself if the option is
 * set, and disposes it on unload.
 */
using System.Windows;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.ModalDialog
{
	public class DialogWindow : Window
	{
		private VanishMouseOnIdle m_vanish;
		
		
		protected DialogWindow()
		{
			Loaded+=(OnLoaded);
			Unloaded+=(OnUnloaded);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			m_vanish?.Dispose();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (Options.Options.UsesMouseVanishOnIdle)
			{
				m_vanish = new VanishMouseOnIdle(this);
			}
		}
	}
}
