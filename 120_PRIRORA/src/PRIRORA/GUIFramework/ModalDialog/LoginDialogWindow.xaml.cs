/*
 * Shows a password prompt owned by the application's main window and reports the entered password
 * back. The constructor subscribes to the owner's visibility so the dialog closes when the owner
 * is hidden, then fills the title and body. OpenDialog blocks input to the owner and shows the
 * window modally. After it closes, OpenDialog raises ResponseCallback with Ok only when the result
 * was true, otherwise Cancel.
 */
using System;
using System.Windows;
using PRIRORA.ModalDialogLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIFramework.ModalDialog
{
	/// <summary>
	/// Interaction logic for LoginDialogWindow.xaml
	/// </summary>
	public partial class LoginDialogWindow : DialogWindow, IDialog
	{
		public LoginDialogWindow()
		{
			InitializeComponent();
		}

		public LoginDialogWindow(DisplayData displayData)
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;

			if (Owner != null)
			{
				Owner.IsVisibleChanged+=(OwnerOnIsVisibleChanged);
			}

			UpdateDialog(displayData);
		}

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LoginDialogWindow", System.Diagnostics.SourceLevels.Information, !ProcessUtil.IsInDesignMode);

		private DisplayData m_displayData;

		public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;


		public void UpdateDialog(DisplayData data)
		{
			m_displayData = data;

			Title = m_displayData.TitleText.ToUpper();

			m_bodyTextBlock.Text = m_displayData.BodyText;
			m_titleTextBlock.Text = m_displayData.TitleText;
		}

		public bool? OpenDialog()
		{
			bool? dialogResult = null;

			try
			{
				Owner.IsHitTestVisible = false;

				dialogResult = ShowDialog();

				// ShowDialog returns only after the window closes, so the password is read once
				// the user has finished; the cancel button closes without a result, giving false
				// and so Cancel.
				DialogResponseData dialogResponse = new DialogResponseData(m_displayData.DataId, (dialogResult == true) ? ResponseType.Ok : ResponseType.Cancel, m_passwordBox.Password);

				ResponseCallback?.Invoke(this, new DialogResponseDataEventArgs(dialogResponse));
			}
			catch(Exception e)
			{
				// If ShowDialog throws, the logged error leaves dialogResult null, which is
				// returned.
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ModalDialogLoginWindow.ShowWindow threw: {0}", e);
			}

			return dialogResult;
		}

		public void CloseDialog()
		{
			Owner.IsHitTestVisible = true;
			Close();
		}

		public bool DialogShowing => IsVisible;


		private void OwnerOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Owner.IsVisible == false)
			{
				CloseDialog();
			}
		}

		private void m_cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void m_okButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a modal window closes it and makes ShowDialog return true.
			DialogResult = true;
		}

		/// <summary>
		/// Copies typed text into the password box, which is the value OpenDialog reports.
		/// </summary>
		private void m_passwordTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			m_passwordBox.Password = m_passwordTextBox.Text;
		}
	}
}
