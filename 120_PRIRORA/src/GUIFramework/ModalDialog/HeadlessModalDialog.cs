/*
 * Takes the place of a visible dialog when none can be shown. Opening blocks mouse input to the
 * given window and sets the showing flag, and closing restores both. OpenDialog returns null at
 * once instead of waiting for a response.
 */
using System;
using System.Windows;
using PRIRORA.ModalDialogLib;

namespace GUIFramework.ModalDialog
{
	public class HeadlessModalDialog : IDialog
	{
		private readonly Window m_appWindow;
		private          bool   m_dialogShowing;
		
		
		public HeadlessModalDialog(Window appWindow)
		{
			m_appWindow = appWindow;

		}

		public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

		#region IModalDialog Members

		public void UpdateDialog(DisplayData data)
		{
		}

		public bool? OpenDialog()
		{
			// With a null window both OpenDialog and CloseDialog do nothing, so DialogShowing
			// stays false.
			if (m_appWindow != null)
			{
				m_dialogShowing              = true;
				m_appWindow.IsHitTestVisible = false;
			}

			return default(bool?);
		}

		public void CloseDialog()
		{
			if (m_appWindow != null)
			{
				m_dialogShowing              = false;
				m_appWindow.IsHitTestVisible = true;
			}
		}

		public bool DialogShowing => m_dialogShowing;

		#endregion

		#region Emulation

		private void CheckEmulator()
		{
			ResponseCallback?.Invoke(this, null);
		}

		#endregion
	}
}
