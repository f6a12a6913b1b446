/*
 * Base window that accepts display and hide requests, possibly from other threads, and marshals
 * them onto its dispatcher to drive a dialog window that a subclass supplies. A lock guards the
 * displayed flag and the current data. The first Display queues ShowWindow, and later calls with
 * the same DataId queue an Update. Hide queues teardown that closes and drops the dialog window.
 * Responses from the dialog window are relayed through ResponseCallback, and status subscribers
 * are told on show and with null on hide.
 */
using System;
using System.Diagnostics;
using System.Windows;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.ModalDialog;
using PRIRORA.NetworkTypes.DirectData;

namespace PRIRORA.BrariTor
{
    /// <summary>
    /// Specialised window that displays a Prirora specific modal dialog window
    /// </summary>
    public abstract class ModalDialogWindowControl : Window, IModalDialogDisplay
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ModalDialogWindowControl", SourceLevels.Warning, true, false);

        public event DialogWindowStatus DialogWindowStatusChange;

        public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

        private readonly Object m_syncRoot = new Object();
        private bool m_displayed;
        private DisplayData m_displayData;
        private IDialogWindow m_dialogWindow;

        protected ModalDialogWindowControl(){}

        protected IDialogWindow DialogWindow
        {
            get { return m_dialogWindow; }
            set { m_dialogWindow = value; }
        }

        void IModalDialogDisplay.Display(DisplayData displayData)
        {
            lock (m_syncRoot)
            {
                if (!m_displayed)
                {
                    // New
                    m_displayed = true;
                    m_displayData = displayData;
                    // Only queued here; the window opens later on the UI thread, while m_displayed
                    // is already true so concurrent calls take the update path.
                    Dispatcher.BeginInvoke(new Action<DisplayData>(ShowWindow), displayData);
                }
                else if (m_displayData.DataId == displayData.DataId)
                {
                    // Update
                    Dispatcher.BeginInvoke(new Action<DisplayData>(Update), displayData);
                }
                else
                {
                    // Data with a different DataId while displayed is logged and dropped, so a
                    // caller must Hide before showing new content.
                    Console.WriteLine("IModalDialogDisplay.Display: Bad display data for update.");
                }
            }
        }

        void IModalDialogDisplay.Hide()
        {
            lock (m_syncRoot)
            {
                if (m_displayed)
                {
                    Dispatcher.BeginInvoke(new Action(Hide));
                    // The flag clears before the queued Hide runs, so a following Display queues
                    // its ShowWindow behind the teardown on the same dispatcher.
                    m_displayed = false;
                }
            }
        }

        /// <summary>
        /// Does nothing unless a subclass has set DialogWindow; status subscribers hear of the show
        /// before ShowWindow is called on it.
        /// </summary>
        protected virtual void ShowWindow(DisplayData displayData)
        {
            if (DialogWindow != null)
            {
                DialogWindow.ResponseCallback += DialogWindowOnResponseCallback;
                OnDialogWindowStatusChange(displayData);
                DialogWindow.ShowWindow();
            }
        }

        private void Update(DisplayData displayData)
        {
            if (DialogWindow != null)
            {
                DialogWindow.Update(displayData);
            }
        }

        /// <summary>
        /// This private method hides Window.Hide, so the window itself is not hidden here;
        /// DialogWindow is cleared, so a subclass must assign a new one before the next show.
        /// </summary>
        private void Hide()
        {
            if (DialogWindow != null)
            {
                DialogWindow.ResponseCallback -= DialogWindowOnResponseCallback;
                DialogWindow.CloseWindow();
                DialogWindow = null;
                OnDialogWindowStatusChange(null);
            }
        }

        protected void DialogWindowOnResponseCallback(object sender, DialogResponseDataEventArgs e)
        {
            EventHandler<DialogResponseDataEventArgs> handler = ResponseCallback;

            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void OnDialogWindowStatusChange(DisplayData displayData)
        {
            DialogWindowStatus status = DialogWindowStatusChange;

            if (status != null)
            {
                // Subscribers receive a newly constructed DisplayData built from the data, or null
                // when the dialog is hidden.
                DisplayData dataCopy = displayData == null ? null : new DisplayData(displayData);
                status(dataCopy);
            }
        }
    }
}
