/*
 * Contract for one dialog window: push display data, open, close, query visibility and raise
 * responses.
 */
using System;

namespace PRIRORA.ModalDialogLib
{
    public interface IDialog
    {
        void UpdateDialog(DisplayData data);
        bool? OpenDialog();
        void CloseDialog();
        bool DialogShowing { get; }
        event EventHandler<DialogResponseDataEventArgs> ResponseCallback;
    }
}
