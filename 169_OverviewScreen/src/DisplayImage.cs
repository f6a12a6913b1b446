/*
 * Forwards modal dialog requests to DialogStatusChange listeners: Display passes a new DisplayData
 * built from the given one, and Hide passes null whatever id it gets.
 */
using System;

namespace OverviewScreen
{
    using PRIRORA.ModalDialogLib;

    internal class DisplayImage : IModalDialogDisplay
    {
        public DisplayImage() {
        }

        public event DialogStatusChangeEventHandler DialogStatusChange;

        /// <summary>
        /// Added and removed handlers are ignored.
        /// </summary>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback {
            add {
            }
            remove {
            }
        }

        public void Display(DisplayData displayData) {
            this.DialogStatusChange?.Invoke(new DisplayData(displayData));
        }

        public void Hide(System.Guid id) {
            this.DialogStatusChange?.Invoke(null);
        }
    }
}
