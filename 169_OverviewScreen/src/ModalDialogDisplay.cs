namespace OverviewScreen
{
    using System;
    using PRIRORA.ModalDialogLib;

    /// <summary>
    /// Modal dialog display that passes dialog status changes on to its listeners
    /// </summary>
    internal class ModalDialogDisplay : IModalDialogDisplay
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModalDialogDisplay"/> class. 
        /// Create a new instance of the modal dialog
        /// </summary>
        public ModalDialogDisplay()
        {
        }

        /// <summary>
        /// A dialog status change event, you can use this to track whether the dialog
        /// is shown, hidden or new data is provided
        /// </summary>
        public event DialogStatusChangeEventHandler DialogStatusChange;

        /// <summary>
        /// Event for when the user makes a response
        /// </summary>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            add
            {
            }

            remove
            {
            }
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        /// <param name="displayData">The data of the dialog to display</param>
        public void Display(DisplayData displayData)
        {
            // Copies the handler first so a listener removed on another thread cannot null it
            // between check and call.
            DialogStatusChangeEventHandler dialogStatusChange = this.DialogStatusChange;
            if (dialogStatusChange != null)
            {
                // Listeners receive a copy of the display data, not the caller's instance.
                dialogStatusChange(new DisplayData(displayData));
            }
        }

        /// <summary>
        /// Hide the dialog
        /// </summary>
        /// <param name="id">The unique id of the dialog to hide</param>
        public void Hide(Guid id)
        {
            DialogStatusChangeEventHandler dialogStatusChange = this.DialogStatusChange;
            if (dialogStatusChange != null)
            {
                // A null payload tells listeners the dialog is hidden; the id is not passed on.
                dialogStatusChange(null);
            }
        }
    }
}
