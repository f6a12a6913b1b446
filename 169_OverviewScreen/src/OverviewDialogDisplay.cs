/*
 * Turns modal dialog requests into one DialogStatusChange event. Display raises it with a new
 * DisplayData built from the request, and Hide raises it with null. Handlers added to the response
 * callback are dropped.
 */
using System;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    internal class OverviewDialogDisplay : IModalDialogDisplay
    {
        public event DialogStatusChangeEventHandler DialogStatusChange;

        event EventHandler<DialogResponseDataEventArgs>
        IModalDialogDisplay.ResponseCallback
        {
            add { }
            remove { }
        }

        public void Display(DisplayData displayData)
        {
            var handler = DialogStatusChange;
            if (handler != null)
                handler(new DisplayData(displayData));
        }

        /// <summary>
        /// The id is ignored, so every Hide call raises null whichever dialog it names.
        /// </summary>
        public void Hide(Guid id)
        {
            var handler = DialogStatusChange;
            if (handler != null)
                handler(null);
        }
    }
}
