using System;

using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Class to ensure a REMOTE LOGIN dialog is opened and closed as needed.
    /// </summary>
    public class RemoteLoginDialogHandler
    {
        #region Constructor
        /// <summary>
        /// RemoteLoginDialogHandler Constructor
        /// </summary>
        /// <param name="remoteConnectionsViewModel">The RemoteConnectionsViewModal to watch for RequiresPassword messages.</param>
        public RemoteLoginDialogHandler(RemoteConnectionsViewModel remoteConnectionsViewModel)
        {
            this.remoteConnectionsViewModel = remoteConnectionsViewModel;
            this.remoteConnectionsViewModel.RemoteServerRequiresPasswordChanged += this.OnRemoteServerRequiresPasswordChanged;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Event handler - Callback Method to handle showing and hiding the Password dialog when a password is required.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnRemoteServerRequiresPasswordChanged(object sender, EventArgs e)
        {
            // The HasValue check stops a second dialog from opening while one is showing. Any
            // other change, including the password no longer being required, hides it.
            if (this.remoteConnectionsViewModel.RemoteServerRequiresPassword && !this.remoteDialog.HasValue)
            {
                RemoteServerData serverData = this.remoteConnectionsViewModel.ConnectionData.CurrentRemoteServer;
                string serverName = $"{serverData.Name} {serverData.IpAddress}";

                RequestData requestData = new RequestData(
                    DialogType.PasswordPrompt,
                    RemoteLoginDialogName,
                    $"Enter password for {serverName}",
                    NetworkDisplayScope.LocalMachine,
                    RequestData.SetupMenuAppComponents());
                // The handler is attached before ShowDialog so a response cannot arrive unhandled.
                requestData.OnResponseReceived += this.OnDialogResponse;
                this.remoteDialog = Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(requestData);
            }
            else
            {
                this.HideDialog();
            }
        }

        /// <summary>
        /// Event handler - Callback method to send the password to the RemoteConnectionsViewModel when OK pressed, or disconnect from the selected RemoteServer when Cancel pressed.
        /// </summary>
        /// <param name="dialogResponseData">Contains OK or Cancel response.</param>
        private void OnDialogResponse(DialogResponseData dialogResponseData)
        {
            // Responses for other dialogs, or after this one was hidden, are ignored by matching
            // the id.
            if (this.remoteDialog.HasValue && this.remoteDialog.Value == dialogResponseData.DialogId)
            {
                try
                {
                    if (dialogResponseData.Type == ResponseType.Ok)
                    {
                        this.remoteConnectionsViewModel.SetPasswordForRemoteServer(dialogResponseData.ResponseString);
                    }
                    else
                    {
                        this.remoteConnectionsViewModel.DisconnectCurrentRemoteServer();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so a failure here does not break the
                    // dialog callback.
                    Console.WriteLine($"Exception thrown during dialog response callback: {ex}");
                }
            }
        }

        /// <summary>
        /// Method to hide the REMOTE LOGIN dialog once the password has been accepted.
        /// </summary>
        private void HideDialog()
        {
            if (this.remoteDialog.HasValue)
            {
                Singleton<ModalDialog>.Instance.DialogManager.HideDialog(this.remoteDialog.Value);
                this.remoteDialog = null;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Stores the Guid of the current modal remote login dialog.
        /// </summary>
        private Guid? remoteDialog = null;

        /// <summary>
        /// Stores the RemoteConnectionsViewModal which provides remote login info.
        /// </summary>
        private readonly RemoteConnectionsViewModel remoteConnectionsViewModel;
        #endregion

        #region Constants
        /// <summary>
        /// Title of the REMOTE LOGIN dialog.
        /// </summary>
        private const string RemoteLoginDialogName = "REMOTE LOGIN";
        #endregion
    }
}
