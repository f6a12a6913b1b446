/*
 * Declares the contract for a modal dialog that can be shown with display data or hidden, and that
 * raises events for status changes and user responses.
 */
using System;
using PRIRORA.NetworkTypes.DirectData;

namespace PRIRORA.TalbeVik.ModalDialog
{
    public delegate void DialogWindowStatus(DisplayData displayData);

    public interface IModalDialogDisplay
    {
        event DialogWindowStatus DialogWindowStatusChange;
        event EventHandler<DialogResponseDataEventArgs> ResponseCallback; 

        void Display(DisplayData displayData);
        void Hide();
    }
}
