/*
 * Modal dialog display that reports state through one DialogStatusChange event: Display raises it
 * with a copy of the data, Hide with null; response-callback subscriptions are ignored.
 */
using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
    internal class PackageOptionsGroupAttribute : IModalDialogDisplay
    {
        public event DialogStatusChangeEventHandler DialogStatusChange;

        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback { add { } remove { } }

        public void Display(DisplayData displayData)
        {
            DialogStatusChange?.Invoke(new DisplayData(displayData));
        }

        public void Hide(Guid id)
        {
            DialogStatusChange?.Invoke(null);
        }
    }
}
