using System.Windows;
using System.Windows.Threading;
using PRIRORA.ModalDialogLib;

namespace GUIFramework.ModalDialog
{
	////////////////////////////////////////////////////////////////////////////////////
	// a class that will work with a standard gui app framework
	////////////////////////////////////////////////////////////////////////////////////
	public abstract class GuiAppModalDialogDisplay : DispatcherModalDialogDisplay
	{
		protected readonly Application m_app;
		
		
		/// <summary>
		/// Dialogs are marshalled onto the application's dispatcher thread.
		/// </summary>
		protected GuiAppModalDialogDisplay(Application app) : base(app.Dispatcher)
		{
			m_app = app;
		}

		/// <summary>
		/// False when there is no main window yet, as well as when it is hidden.
		/// </summary>
		protected override bool AppDisplayShowing()
		{
			return m_app.MainWindow != null && m_app.MainWindow.IsVisible;
		}

		protected bool IsNotMinimised()
		{
			return (m_app.MainWindow != null && m_app.MainWindow.WindowState != WindowState.Minimized);
		}

		protected override void OnDialogShowEnded()
		{
			// return the focus to the main window when we're finished showing a dialog
			// but only if something else doesn't desire it first, e.g. creating another dialog
			if (m_app.MainWindow?.IsKeyboardFocusWithin == false)
			{
				// Skipped when focus already sits inside the main window, such as in a following
				// dialog.
				m_app.MainWindow.Focus();
			}
		}
	}
}
