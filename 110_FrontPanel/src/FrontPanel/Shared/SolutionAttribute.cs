namespace FrontPanel.Shared
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.NetworkAuthentication;

    /// <summary>
    /// This class handles view model responsibilities of opening and closing password dialogs
    /// during service startup process
    /// </summary>
    public class SolutionAttribute
    {
        /// <summary>
        /// The remote login title used in password dialogs
        /// </summary>
        private const string DialogTitle = "REMOTE LOGIN";

        /// <summary>
        /// Lock guarding the active request
        /// </summary>
        private readonly object requestLock = new object();

        /// <summary>
        /// The model connection to the dialog manager
        /// </summary>
        private readonly ConfigEditorServerLayout dialogManager;

        /// <summary>
        /// The password needed dialog data
        /// </summary>
        private PasswordRequest activeRequest;

        /// <summary>
        /// The id of the connection busy dialog
        /// </summary>
        private Guid? busyDialogId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionAttribute" /> class.
        /// </summary>
        /// <param name="apiClient">The API client.</param>
        /// <param name="dialogManager">The dialog manager.</param>
        public SolutionAttribute(AssignerClient apiClient, ConfigEditorServerLayout dialogManager)
        {
            apiClient.ConnectionChanged += this.OnConnectionChanged;
            apiClient.ServiceReassignmentStatusChanged += this.OnReassignmentChanged;
            this.dialogManager = dialogManager;

            NetworkAuthenticationClient.Instance.PasswordNeeded += this.OnPasswordNeeded;
        }

        /// <summary>
        /// The api client event handler for reassignment progress
        /// during the service restart startup sequence
        /// </summary>
        /// <param name="sender">The event sender (api client).</param>
        /// <param name="args">The reassignment info event args.</param>
        private void OnReassignmentChanged(object sender, AssignerClient.ClientReassignmentInfoEventArgs args)
        {
            // Any busy dialog still showing is closed first, so at most one is ever open.
            if (busyDialogId.HasValue)
            {
                this.dialogManager.CopyEmulator(busyDialogId.Value);
                busyDialogId = null;
            }

            // The busy dialog appears only for a remote connection while reassignment is in
            // progress. Every status event closes it and then raises it again if those conditions
            // still hold.
            if (!args.ConnectedLocally && args.ReassignmentInProgress && !busyDialogId.HasValue)
            {
                var data = new DialogStackServerLayout(DialogType.Busy, "Starting Connection", "Please Wait...") { DialogDisplayScope = NetworkDisplayScope.SingleDevice, DialogDisplayTarget = AppDisplayScope.ThisApp };
                busyDialogId = this.dialogManager.CheckMenuItem(data);
            }
        }

        /// <summary>
        /// The api client event handler for connection changes
        /// </summary>
        /// <param name="sender">The event sender (api client).</param>
        /// <param name="args">The connection changed event args.</param>
        private void OnConnectionChanged(object sender, AssignerClient.ConnectionChangedEventArgs args)
        {
            var token = false;

            try
            {
                // The Monitor.Enter overload with a ref flag sets token only once the lock is
                // really taken, so finally releases it only in that case.
                System.Threading.Monitor.Enter(this.requestLock, ref token);
                // Losing the connection closes a pending password dialog and drops the request, so
                // a later PasswordNeeded can open a fresh one.
                if (this.activeRequest != null && !args.Connected)
                {
                    this.dialogManager.CopyEmulator(this.activeRequest.RequestData.DialogId);
                    this.activeRequest = null;
                }
            }
            finally
            {
                if (token)
                {
                    System.Threading.Monitor.Exit(this.requestLock);
                }
            }
        }

        /// <summary>
        /// The NAC event handler for when passwords are needed for remote login
        /// </summary>
        /// <param name="sender">The event sender (NAC).</param>
        /// <param name="args">The password needed event args.</param>
        private void OnPasswordNeeded(object sender, PasswordNeededEventArgs args)
        {
            var token = false;

            try
            {
                System.Threading.Monitor.Enter(this.requestLock, ref token);
                // Only one password dialog is open at a time; further requests that arrive while
                // it is pending are dropped, not queued.
                if (this.activeRequest == null)
                {
                    this.activeRequest = new PasswordRequest
                    {
                        PasswordNeededEventArgs = args,
                        RequestData = new DialogStackServerLayout(DialogType.Password, DialogTitle, $"Enter password for server at {args.IpAddress}")
                        {
                            DialogDisplayScope = NetworkDisplayScope.SingleDevice,
                            DialogDisplayTarget = AppDisplayScope.ThisApp
                        }
                    };

                    this.activeRequest.RequestData.OnResponseReceived += this.OnPasswordResponseReceived;

                    this.dialogManager.CheckMenuItem(this.activeRequest.RequestData);
                }
            }
            finally
            {
                if (token)
                {
                    System.Threading.Monitor.Exit(this.requestLock);
                }
            }
        }

        /// <summary>
        /// The dialog manager completion callback for password needed dialog
        /// </summary>
        /// <param name="responseData">The response data.</param>
        private void OnPasswordResponseReceived(DialogResponseData responseData)
        {
            var token = false;

            try
            {
                System.Threading.Monitor.Enter(this.requestLock, ref token);
                // A response is used only when its dialog id matches the pending request; late
                // answers to a closed or replaced dialog are ignored.
                if (this.activeRequest != null && responseData.DialogId == this.activeRequest.RequestData.DialogId)
                {
                    if (responseData.Type == ResponseType.Ok)
                    {
                        NetworkAuthenticationClient.Instance.AddOrReplacePassword(this.activeRequest.PasswordNeededEventArgs.IpAddress, this.activeRequest.PasswordNeededEventArgs.ComponentType, responseData.ResponseString);
                    }
                    else if (responseData.Type == ResponseType.IgnoreSession)
                    {
                        // Ignore that the specified component is trying to create a session on our machine.
                        PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(this.activeRequest.PasswordNeededEventArgs.ComponentType);
                    }

                    // The request is cleared for every response type, including cancel, so the
                    // next PasswordNeeded can open a dialog again.
                    this.activeRequest = null;
                }
                else
                {
                    Console.WriteLine("OnPasswordNeededResponseReceived: Login session data no longer exists.");
                }
            }
            finally
            {
                if (token)
                {
                    System.Threading.Monitor.Exit(this.requestLock);
                }
            }
        }

        /// <summary>
        /// Internal class for storing last active password needed request data
        /// </summary>
        private class PasswordRequest
        {
            /// <summary>
            /// Gets or sets the password needed event args.
            /// </summary>
            public PasswordNeededEventArgs PasswordNeededEventArgs { get;  set; }

            /// <summary>
            /// Gets or sets the dialog request object
            /// </summary>
            public DialogStackServerLayout RequestData { get; set; }
        }
    }
}
