/*
 * Implements the general modal dialog used for progress, blocking operations and user prompts. The
 * constructor attaches the window to the main window and sets, once, which progress bar and
 * buttons are visible for the request type. It then fills the texts, and UpdateDialog can be
 * called again later to refresh title, body and progress. Button clicks do not close the window:
 * they raise ResponseCallback with the stored request's DataId and a response type. Closing is
 * left to CloseDialog or to the owner being hidden.
 */
using System;
using System.Windows;
using PRIRORA.ModalDialogLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIFramework.ModalDialog
{
	/// <summary>
	/// A modal dialog
	/// </summary>
	public partial class ModalDialogWindow : IDialog
	{
		public ModalDialogWindow(DisplayData displayData)
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;

			if (Owner != null)
			{
				Owner.IsVisibleChanged+=(OwnerOnIsVisibleChanged);
			}

			AddTemplate(displayData);

			UpdateDialog(displayData);

			// The window does not take activation when it is first shown.
			ShowActivated = false;
		}

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ModalDialogWindow", System.Diagnostics.SourceLevels.Information, !ProcessUtil.IsInDesignMode);

		private DisplayData m_displayData;

		public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;


		private void AddTemplate(DisplayData btnCategory)
		{
			try
			{
				// Progress shows a determinate bar and BlockingOperation an indeterminate one;
				// other types hide the bar while keeping its layout space.
				m_progressBar.Visibility = (((btnCategory.Type == DialogType.Progress) || 
				                             (btnCategory.Type == DialogType.BlockingOperation)) ? Visibility.Visible : Visibility.Hidden);

				m_progressBar.IsIndeterminate = btnCategory.Type == DialogType.BlockingOperation;


				if (btnCategory.Type == DialogType.UserPrompt)
				{
					// Only prompt requests change button visibility; YesNo reuses the ok and
					// cancel buttons, while YesNoCancel shows the yes and no buttons.
					switch (btnCategory.ButtonType)
					{
						case UserPromptButtonType.OkCancel:

							m_cancelButton.Visibility = Visibility.Visible;

							break;

						case UserPromptButtonType.Ok:
							
							m_okButton.Visibility = Visibility.Visible;

							break;

						case UserPromptButtonType.YesNo:

							m_okButton.Visibility = Visibility.Visible;
							m_cancelButton.Visibility = Visibility.Visible;

							break;

						case UserPromptButtonType.YesNoCancel:

							m_yesButton.Visibility = Visibility.Visible;
							m_noButton.Visibility = Visibility.Visible;

							break;
					}
				}
			}

			catch (System.Exception e)
			{
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ModalDialogWindow.Init threw: {0}", e);
			}
		}


		public void UpdateDialog(DisplayData data)
		{
			try
			{
				// The title is displayed in upper case; each text field is reassigned only when it
				// differs from what is shown.
				if (data.TitleText != m_titleTextBlock.Text.ToUpper())
				{
					m_titleTextBlock.Text = data.TitleText.ToUpper();
				}

				if (data.BodyText != m_bodyTextBlock.Text)
				{
					m_bodyTextBlock.Text = data.BodyText;
				}

				// Progress is a fraction scaled to the bar's value, so 0.25 becomes 25, and the
				// bar is written only when the scaled value changes.
				if ((data.Progress*100f).Equals((float)m_progressBar.Value) == false)
				{
					m_progressBar.Value = data.Progress*100f;
				}

				// Stored last so button responses carry the newest DataId; if an assignment above
				// throws, the previous request is kept.
				m_displayData = data;
			}

			catch (System.Exception e)
			{
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ModalDialogWindow.Update threw: {0}", e);
			}
		}

		public bool? OpenDialog()
		{
			try
			{
				// a modal dialog always has restricted access to the owner window
				Owner.IsHitTestVisible = false;

				// ShowDialog blocks until the window closes; if it throws, the error is logged and
				// null is returned.
				return ShowDialog();
			}
			catch (System.Exception e)
			{
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ModalDialogWindow.ShowWindow threw: {0}", e);
			}

			return default(bool?);
		}

		/// <summary>
		/// Restores input to the owner before closing, undoing what OpenDialog disabled.
		/// </summary>
		public void CloseDialog()
		{
			Owner.IsHitTestVisible = true;
			this.Close();
		}

		public bool DialogShowing => IsVisible;


		private void OwnerOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Hiding the owner closes the dialog, which also ends a pending ShowDialog.
			if (Owner.IsVisible == false)
			{
				CloseDialog();
			}
		}


		/// <summary>
		/// Exceptions thrown by subscribers are logged rather than passed back to the button click
		/// handler.
		/// </summary>
		private void OnButtonResponse(DialogResponseData args)
		{
			try
			{
				ResponseCallback?.Invoke(this, new DialogResponseDataEventArgs(args));
			}

			catch(Exception e)
			{
      			s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ModalDialogWindow.OnButtonResponse threw: {0}", e);
			}
		}

		private void m_okButton_Click(object sender, RoutedEventArgs e)
		{
			// Responses from this window's buttons always carry empty text.
			OnButtonResponse(new DialogResponseData(m_displayData.DataId, ResponseType.Ok, ""));
		}

		private void m_noButton_Click(object sender, RoutedEventArgs e)
		{
			OnButtonResponse(new DialogResponseData(m_displayData.DataId, ResponseType.No, ""));
		}

		private void m_yesButton_Click(object sender, RoutedEventArgs e)
		{
			OnButtonResponse(new DialogResponseData(m_displayData.DataId, ResponseType.Yes, ""));
		}

		private void m_cancelButton_Click(object sender, RoutedEventArgs e)
		{
			OnButtonResponse(new DialogResponseData(m_displayData.DataId, ResponseType.Cancel, ""));
		}
	}
}
