using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UtilsLib;

using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Utils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.BrariTor
{
    /// <summary>
    ///     Interaction logic for ModalDialogWindow.xaml.
    /// </summary>
    public partial class ModalDialogWindow : Window, IDialogWindow
    {
        #region private members

        /// <summary>
        /// Last data passed to Update; the button handlers read DataId from it, so it must be set
        /// before any button can be clicked.
        /// </summary>
        private DisplayData m_dialogData;

        #endregion

        #region public events

        /// <summary>
        ///     This is the only event we publish - the launching control needs to be notified when the user selects a dialog
        ///     response.
        /// </summary>
        public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

        #endregion

        #region c'tor

        public ModalDialogWindow(DisplayData displayData)
        {
            InitializeComponent();

            // The owner must be set before the window is shown, so that
            // WindowStartupLocation="CenterOwner" centres it on the main window.
            Owner = Application.Current.MainWindow;

            // Button and progress bar visibility is fixed here once; Update only refreshes the
            // texts and the progress value, so a later change of Type or ButtonType has no effect.
            FormatIcon(displayData);
            Update(displayData);

            Activated += OnActivated;
            Deactivated += OnDeactivated;
        }

        #endregion

        #region public methods

        /// <summary>
        ///     This is used to keep the wizard on top over the grid, but still behind the Icon Toolbar.
        ///     without doing this, the wizard window would always display over the icon toolbar.
        /// </summary>
        /// <param name = "sender"></param>
        /// <param name = "eventArgs"></param>
        private void OnDeactivated(object sender, EventArgs eventArgs)
        {
            Topmost = false;
        }

        /// <summary>
        ///     This is used to keep the wizard on top over the grid, but still behind the Icon Toolbar.
        ///     without doing this, the wizard window would always display over the icon toolbar.
        /// </summary>
        /// <param name = "sender"></param>
        /// <param name = "eventArgs"></param>
        private void OnActivated(object sender, EventArgs eventArgs)
        {
            Topmost = true;
        }

        private void FormatIcon(DisplayData data)
        {
            try
            {
                // Hidden rather than Collapsed keeps the progress row's height, so the dialog is
                // the same size with or without a bar.
                m_progressBar.Visibility = (data.Type == DialogType.Progress || data.Type == DialogType.BlockingOperation)
                                               ? Visibility.Visible
                                               : Visibility.Hidden;
                // BlockingOperation shows the endless animation; Progress shows Value out of
                // 0..100.
                m_progressBar.IsIndeterminate = data.Type == DialogType.BlockingOperation;
                if (data.Type == DialogType.UserPrompt)
                {
                    switch (data.ButtonType)
                    {
                        case UserPromptButtonType.Ok:
                            m_okButton.Visibility = Visibility.Visible;
                            break;
                        case UserPromptButtonType.Cancel:
                            m_cancelButton.Visibility = Visibility.Visible;
                            break;
                        case UserPromptButtonType.OkCancel:
                            m_okButton.Visibility = Visibility.Visible;
                            m_cancelButton.Visibility = Visibility.Visible;
                            break;
                        case UserPromptButtonType.YesNo:
                            m_yesButton.Visibility = Visibility.Visible;
                            m_noButton.Visibility = Visibility.Visible;
                            break;
                        // None, or any value not listed, leaves every button collapsed, so the
                        // dialog can then only be closed by code.
                        case UserPromptButtonType.None:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ModalDialogWindow.Init threw: {0}", e);
            }
        }

        public void Update(DisplayData data)
        {
            try
            {
                // Each property is only assigned when its value differs, which avoids needless
                // layout passes on repeated updates.
                if (data.TitleText != m_dialogIdMap.Text)
                {
                    m_dialogIdMap.Text = data.TitleText;
                }
                if (data.BodyText != m_dialogDataMap.Text)
                {
                    m_dialogDataMap.Text = data.BodyText;
                }
                // Progress is a fraction from 0 to 1 mapped onto the bar's 0..100 range, e.g. 0.42
                // becomes 42. The exact float comparison only skips a write when the value is
                // unchanged.
                if (!(data.Progress*100f).Equals((float) m_progressBar.Value))
                {
                    m_progressBar.Value = (data.Progress*100f);
                }
                m_dialogData = data;
            }
            catch (Exception e)
            {
                Console.WriteLine("ModalDialogWindow.Update threw: {0}", e);
            }
        }

        public bool? ShowWindow()
        {
            try
            {
                // Blocks until the window closes; an exception is logged and reported as null, the
                // same result as no choice.
                return ShowDialog();
            }
            catch (Exception e)
            {
                Console.WriteLine("ModalDialogWindow.ShowWindow threw: {0}", e);
                return null;
            }
        }

        public void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// Raises ResponseCallback; a button click does not close the window itself, so the
        /// subscriber decides whether to call CloseWindow.
        /// </summary>
        private void ExtractToolbar(ResponseData data)
        {
            try
            {
                if (ResponseCallback != null)
                {
                    ResponseCallback(this, new DialogResponseDataEventArgs(data));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ModalDialogWindow.OnButtonResponse threw: {0}", e);
            }
        }

        #endregion

        /// <summary>
        /// Each button is wired to both Click and TouchUp, so a single touch can raise the response
        /// twice.
        /// </summary>
        private void m_okButton_Click(object sender, RoutedEventArgs e)
        {
            ExtractToolbar(new ResponseData(m_dialogData.DataId, ResponseType.Ok, ""));
        }

        private void m_noButton_Click(object sender, RoutedEventArgs e)
        {
            ExtractToolbar(new ResponseData(m_dialogData.DataId, ResponseType.No, ""));
        }

        private void m_yesButton_Click(object sender, RoutedEventArgs e)
        {
            ExtractToolbar(new ResponseData(m_dialogData.DataId, ResponseType.Yes, ""));
        }

        private void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            ExtractToolbar(new ResponseData(m_dialogData.DataId, ResponseType.Cancel, ""));
        }
    }
}
