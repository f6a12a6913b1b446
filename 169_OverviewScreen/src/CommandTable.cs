namespace OverviewScreen
{
    #region Namespace Inclusions
    using System;

    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.TalbeVik.ModalDialog;
    #endregion

    /// <summary>
    /// Class to handle a Modal Dialog Display. Receives dialog requests and
    /// raises an event so that the dialog window is shown or hidden.
    /// </summary>
    class CommandTable : IModalDialogDisplay
    {
        #region Public Events

        /// <summary>
        /// Fires the DialogWindowStatusChanged event.
        /// </summary>
        /// <remarks>
        /// This event fires when a dialog needs to be shown or hidden
        /// </remarks>
        public event DialogWindowStatus DialogWindowStatusChange;

        /// <summary>Fires when an answer is returned from a modal dialog. (Explicit)</summary>
        /// <remarks>
        /// It must not be possible to set these on this interface
        /// </remarks>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            // Empty accessors, so subscribers to ResponseCallback are dropped and this display
            // never raises responses.
            add { }
            remove { }
        }

        #endregion
        #region Public Methods and Operators

        #region Display

        /// <summary>
        /// Updates the display with parameters for a new dialog.
        /// </summary>
        /// <param name="displayData">The DisplayData.</param>
        /// <remarks>
        /// This method raises DialogWindowStatusChange with a copy of the
        /// incoming DisplayData so that the dialog is displayed.
        /// </remarks>
        public void Display(DisplayData displayData)
        {
            // Copies the delegate to a local so a handler removed between the null check and the
            // call cannot cause a null reference.
            DialogWindowStatus status = this.DialogWindowStatusChange;
            if (status != null)
            {
                // Pass on a copy of the DisplayData
                status(new DisplayData(displayData));
            }
        }
        #endregion

        #region Hide

        /// <summary>
        /// Hides any modal dialog that is shown.
        /// </summary>
        public void Hide()
        {
            DialogWindowStatus status = this.DialogWindowStatusChange;
            if (status != null)
            {
                // A null DisplayData is the signal to hide the dialog.
                status(null);
            }
        }
        #endregion

        #endregion
    }
}
