/*
 * Abstract base for showing modal dialogs on a WPF Dispatcher. DisableWindow and ExitActivator may
 * be called from any thread: they update isDisplaying under a lock and queue OpenDialog,
 * UpdateDisplayedDialog or CloseDisplayedDialog with BeginInvoke. A subclass supplies the actual
 * dialog through Dialog. The dialog's responses are forwarded through timerInstance, display
 * changes through filterInitialized, and the start of a display through firstKeywords.
 */
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace PRIRORA.ModalDialogLib
{
    public abstract class StreamProviderServerLayout : VectorManagerServerLayout
    {
        #region TraceSource
        protected static readonly SeverityTraceSource _TraceSource =
            new SeverityTraceSource("DispatcherModalDialogDisplay", SourceLevels.Warning, true, false);
        #endregion

        protected StreamProviderServerLayout(Dispatcher dispatcher)
            => this.dispatcher = dispatcher;

        #region IModalDialogDisplay interface
        void VectorManagerServerLayout.DisableWindow(PaneDictionaryServerLayout displayData)
        {
            // The lock makes the check and update of isDisplaying atomic across callers, while all
            // dialog work runs later on the dispatcher thread.
            lock (syncLock)
            {
                if (!isDisplaying)
                {
                    isDisplaying = true;
                    // Queued ahead of OpenDialog at the same priority, so listeners hear that a
                    // display is starting before the dialog opens.
                    dispatcher.BeginInvoke(new Action(RaiseDisplayStarting));
                    currentDisplayData = displayData;
                    dispatcher.BeginInvoke(new Action<PaneDictionaryServerLayout>(OpenDialog), displayData);
                }
                else if (currentDisplayData.DataId == displayData.DataId)
                    dispatcher.BeginInvoke(new Action<PaneDictionaryServerLayout>(UpdateDisplayedDialog), displayData);
                else _TraceSource.TraceEvent(TraceEventType.Error, 0, "IModalDialogDisplay.Display: Bad display data for update.");
            }
        }

        void VectorManagerServerLayout.ExitActivator()
        {
            lock (syncLock)
            {
                if (isDisplaying)
                {
                    // The flag is cleared at once, so the next DisableWindow can queue an open
                    // right away. Because dispatcher items of equal priority run in order, the
                    // queued close still runs first.
                    dispatcher.BeginInvoke(new Action(CloseDisplayedDialog));
                    isDisplaying = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when Dialog is null. It subscribes before opening, so a response raised
        /// while the dialog opens is still forwarded.
        /// </summary>
        protected virtual void OpenDialog(PaneDictionaryServerLayout displayData)
        {
            if (Dialog != null)
            {
                Dialog.ResponseCallback += ShowXmlFile;
                RaiseDisplayDataChanged(displayData);
                Dialog.OpenDialog();
            }
        }

        private void UpdateDisplayedDialog(PaneDictionaryServerLayout displayData)
        {
            if (Dialog != null) Dialog.UpdateDialog(displayData);
        }

        private void CloseDisplayedDialog()
        {
            // Dialog is cleared after closing, so a subclass must assign it again before the next
            // OpenDialog runs. Raising null tells listeners that nothing is shown.
            if (Dialog != null)
            {
                Dialog.ResponseCallback -= ShowXmlFile;
                Dialog.CloseDialog();
                Dialog = null;
                RaiseDisplayDataChanged(null);
            }
        }

        protected void ShowXmlFile(object sender, ImageFactoryServerLayout e)
            => timerInstance?.Invoke(sender, e);

        /// <summary>
        /// Each listener receives a fresh copy, or null when the dialog has closed.
        /// </summary>
        private void RaiseDisplayDataChanged(PaneDictionaryServerLayout displayData)
            => filterInitialized?.Invoke(null == displayData ? null : new PaneDictionaryServerLayout(displayData));

        private void RaiseDisplayStarting() => firstKeywords?.Invoke(this, EventArgs.Empty);

        public event SolutionTableServerLayout filterInitialized;

        public event System.EventHandler<ImageFactoryServerLayout> timerInstance;

        public event System.EventHandler firstKeywords;

        private readonly object syncLock = new object();

        protected QueueEditorServerLayout Dialog { get => dialog; set => dialog = value; }

        private QueueEditorServerLayout dialog;

        private readonly Dispatcher dispatcher;
        private bool isDisplaying;
        /// <summary>
        /// Only meaningful while isDisplaying is true. It is read and written only under syncLock.
        /// </summary>
        private PaneDictionaryServerLayout currentDisplayData;
    }
}
