/*
 * A modal dialog display that shows no dialog and only reports status. Display raises
 * DialogStatusChange with a new DisplayData built from the incoming one, and Hide raises it with
 * null. Response handlers are discarded, so no response is ever raised.
 */
using System;

namespace OverviewScreen
{
    internal class SelectionFactoryOutlineAttribute : PRIRORA.ModalDialogLib.IModalDialogDisplay
    {

        private PRIRORA.ModalDialogLib.DialogStatusChangeEventHandler pathAvailable;

        public event PRIRORA.ModalDialogLib.DialogStatusChangeEventHandler DialogStatusChange
        {
            add
            {
                pathAvailable += value;
            }

            remove
            {
                pathAvailable -= value;
            }
        }

#pragma warning disable 67

        event System.EventHandler<PRIRORA.ModalDialogLib.DialogResponseDataEventArgs> PRIRORA.ModalDialogLib.IModalDialogDisplay.ResponseCallback
        {

            add
            {
            }

            remove
            {
            }
        }

        public void Display(PRIRORA.ModalDialogLib.DisplayData displayData)
        {
            pathAvailable?.Invoke(new PRIRORA.ModalDialogLib.DisplayData(displayData));
        }

        public void Hide(Guid id)
        {
            // The id is ignored, so any hide clears the status.
            pathAvailable?.Invoke(null);
        }
    }
}
