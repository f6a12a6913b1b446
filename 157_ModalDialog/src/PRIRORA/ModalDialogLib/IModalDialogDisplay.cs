using System;

namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// This defines the interface that the modal dialog display will implement. We want this in the common library section since
    /// the underlying functionality must reside in the window server so the dialog box may be displayed over other applications, but
    /// we must have the interface to the code to use the dialog service.
    /// </summary>
    public interface IModalDialogDisplay
    {
        event DialogStatusChangeEventHandler DialogStatusChange;
        event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

        void Display(DisplayData displayData);
        /// <summary>
        /// Hides the dialog with this id; the manager passes the id it last displayed.
        /// </summary>
        void Hide(Guid id);
    }
}
