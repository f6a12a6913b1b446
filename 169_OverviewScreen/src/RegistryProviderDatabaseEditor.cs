/*
 * Modal dialog display that turns show and hide requests into one status-change event. Display
 * raises the event with a new DisplayData built from the incoming one, while Hide raises it with
 * null whatever the id. The handler list is updated without locks, and response callbacks are
 * ignored.
 */
using System;
using System.Threading;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    internal class RegistryProviderDatabaseEditor : IModalDialogDisplay
    {
        #region IModalDialogDisplay

        private DialogStatusChangeEventHandler dialogStatusChange;

        public event DialogStatusChangeEventHandler DialogStatusChange
        {
            // Combines the new handler onto a snapshot of the list and retries until
            // CompareExchange confirms no other thread replaced the list in between, so concurrent
            // subscribes or unsubscribes are not lost.
            add
            {
                DialogStatusChangeEventHandler handler = dialogStatusChange;
                DialogStatusChangeEventHandler compareHandler;
                do
                {
                    compareHandler = handler;
                    DialogStatusChangeEventHandler newValue = (DialogStatusChangeEventHandler) Delegate.Combine(compareHandler, value);
                    handler = Interlocked.CompareExchange<DialogStatusChangeEventHandler>(ref dialogStatusChange, newValue, compareHandler);
                } while ((object) handler != compareHandler);
            }
            remove
            {
                DialogStatusChangeEventHandler handler = dialogStatusChange;
                DialogStatusChangeEventHandler compareHandler;
                do
                {
                    compareHandler = handler;
                    DialogStatusChangeEventHandler newValue = (DialogStatusChangeEventHandler) Delegate.Remove(compareHandler, value);
                    handler = Interlocked.CompareExchange<DialogStatusChangeEventHandler>(ref dialogStatusChange, newValue, compareHandler);
                } while ((object)handler != compareHandler);
            }
        }

        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            add { } // not supported
            remove { } // not supported
        }

        public void Display(DisplayData displayData)
        {
            // Nothing is raised when no handler is subscribed. A null argument is left to Hide,
            // and OnDialogStatusChange reads it as no dialog showing.
            dialogStatusChange?.Invoke(new DisplayData(displayData));
        }

        public void Hide(Guid id)
        {
            dialogStatusChange?.Invoke(null);
        }

        #endregion IModalDialogDisplay
    }
}
