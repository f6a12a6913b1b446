namespace PRIRORA.FrontPanel
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using PRIRORA.ViewModel.StatusMessage;

    /// <summary>
    /// The list of status messages that a click on the main window's status bar shows and hides
    /// (written from MainWindow and FrontPanelApp, its callers): it lists the texts of the
    /// status message list's messages (253's StatusMessageListDisplayViewModel).
    /// </summary>
    public class StatusMessageListWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the StatusMessageListWindow class.
        /// </summary>
        public StatusMessageListWindow()
        {
            this.Title = "Status messages";
            this.DataContext = StatusMessageListDisplayViewModel.TheInstance;
            var list = new ListBox { DisplayMemberPath = "Text" };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("MessageList"));
            this.Content = list;
        }

        /// <summary>
        /// Shows the list when it is hidden and hides it when it is shown.
        /// </summary>
        public void ToggleState()
        {
            if (this.IsVisible)
            {
                this.Hide();
            }
            else
            {
                this.Show();
                StatusMessageListDisplayViewModel.TheInstance.OnStatusWindowOpened();
            }
        }

        /// <summary>
        /// Closing the window hides it, so that the status bar can show it again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
