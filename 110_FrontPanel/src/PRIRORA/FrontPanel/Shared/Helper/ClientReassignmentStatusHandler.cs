using System;

using PRIRORA.AssignerClientLib;
using PRIRORA.ModalDialogLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Class to ensure and REASSIGNMENT dialog is opened and closed as needed.
    /// </summary>
    public class ClientReassignmentStatusHandler
    {
        #region Constructor
        /// <summary>
        /// ClientReassignmentStatusHandler constructor.
        /// </summary>
        /// <param name="assignerClient">The AssignerClient to watch for reassignment events.</param>
        /// <param name="modalDialogManager">The ModalDialogManager to use for showing Connecting dialogs.</param>
        public ClientReassignmentStatusHandler(AssignerClient assignerClient, ModalDialogManager modalDialogManager)
        {
            this.modalDialogManager = modalDialogManager;
            assignerClient.ServiceReassignmentStatusChanged += this.OnServiceReassignmentStatusChanged;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method to hide a previously shown REASSIGNMENT dialog when finished reassigning, or to show a REASSIGNMENT dialog when needed and one hasn't been opened already.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArgs">Event arguments, contains reassignment status, whether the FrontPanel is locally connected, and the description of the client's current state.</param>
        private void OnServiceReassignmentStatusChanged(object sender, AssignerClient.ClientReassignmentInfoEventArgs eventArgs)
        {
            // Any open dialog is always hidden first, so each status change either closes the
            // dialog or replaces it with a fresh one.
            if (this.currentReassignmentDialogId.HasValue)
            {
                this.modalDialogManager.HideDialog(this.currentReassignmentDialogId.Value);
                this.currentReassignmentDialogId = null;
            }

            // The dialog is shown only for remote connections while reassignment is in progress.
            // Because of the hide above, the HasValue check is always false here.
            if (!eventArgs.ConnectedLocally && eventArgs.ReassignmentInProgress && !this.currentReassignmentDialogId.HasValue)
            {
                RequestData requestData = new RequestData(
                    DialogType.Progress,
                    "Starting Connection",
                    "Please Wait...",
                    NetworkDisplayScope.LocalMachine,
                    RequestData.SetupMenuAppComponents());
                // The returned id is kept so the next status change can hide this exact dialog.
                this.currentReassignmentDialogId = this.modalDialogManager.ShowDialog(requestData);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Reference to the ModalDialogManager.
        /// </summary>
        private readonly ModalDialogManager modalDialogManager;

        /// <summary>
        /// The Guid of the currently showing REASSIGNMENT dialog (if it's currently showing).
        /// </summary>
        private Guid? currentReassignmentDialogId;
        #endregion
    }
}
