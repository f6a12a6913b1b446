using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
    /// <summary>
    /// A modal dialog for the overview screen
    /// </summary>
    internal class GroupManagerDriveConverter : IModalDialogDisplay
    {
        /// <summary>
        /// Default event
        /// </summary>
        public event DialogStatusChangeEventHandler DialogStatusChange;

        /// <summary>
        /// Not used in this design
        /// </summary>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            // Empty accessors mean subscribers are silently dropped and never receive a callback.
            add { }
            remove { }
        }

        /// <summary>
        /// Called def by UI
        /// </summary>
        public void Display(DisplayData displayData)
        {
            // Listeners get a new DisplayData built from the one passed in, not the caller's
            // instance.
            DialogStatusChange?.Invoke(new DisplayData(displayData));
        }

        /// <summary>
        /// Hide ths modal
        /// </summary>
        public void Hide(Guid id)
        {
            // A null argument signals hide to listeners; the id is not passed along, so any hide
            // request closes the current dialog.
            DialogStatusChange?.Invoke(null);
        }
    }
}
