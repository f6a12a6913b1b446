/*
 * Chooses which dialog class shows a request on the main application window.
 * CreateDialogDisplayWrapper builds a WPF window matched to the request type only while the main
 * window is visible and not minimised. Otherwise it uses a headless dialog that just blocks input,
 * and it always wraps the dialog with the display data.
 */
using System.Windows;
using PRIRORA.GUIFramework.ModalDialog;
using PRIRORA.ModalDialogLib;

namespace GUIFramework.ModalDialog
{
	public class MainScreenAppModalDialogDisplay : GuiAppModalDialogDisplay
	{
		public MainScreenAppModalDialogDisplay(Application mainScreenApp) : base(mainScreenApp)
		{
		}


		protected override DataWrapper CreateDialogDisplayWrapper(DisplayData displayData)
		{
			IDialog dialog;

			if (AppDisplayShowing() && IsNotMinimised())
			{
				switch (displayData.Type)
				{
					case DialogType.Progress:
					case DialogType.UserPrompt:
					case DialogType.BlockingOperation:

						dialog = new ModalDialogWindow(displayData);

						break;
					
					case DialogType.PasswordPrompt:

						dialog = new LoginDialogWindow(displayData);

						break;

					case DialogType.SurfaceLock:

						dialog = new SurfaceLockWindow(displayData, false, false);

						break;
						                                              
					// Unknown types still get a headless dialog, so the caller always receives a
					// wrapper, and the warning records which type was unsupported.
					default:

						dialog = new HeadlessModalDialog(m_app.MainWindow);

						s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CreateDialog cannot display {0}", displayData.Type);

						break;
				}
			}
			else
			{
				dialog = new HeadlessModalDialog(m_app.MainWindow);
			}

			return new DataWrapper(dialog, displayData);
		}
	}
}
