/*
 * Contract for a dialog window: update it with display data, show it for a nullable result, close
 * it, and receive responses through an event.
 */
using System;
using PRIRORA.NetworkTypes.DirectData;

namespace PRIRORA.BrariTor {
    public interface IDialogWindow {
        event EventHandler<DialogResponseDataEventArgs> ResponseCallback;
        void Update(DisplayData data);
        bool? ShowWindow();
        void CloseWindow();
    }
}
