/*
 * Turns network events into modal dialogs. A password request from the authentication client opens
 * a username-and-password dialog, and a service reassignment shows a local status dialog. A lost
 * assigner connection closes any open login dialog. Only one login session is tracked at a time in
 * loginSessionData, and syncLock guards it across the connection, password and response handlers.
 * A string response stores the password for the requesting address and component type. A failed
 * dialog calls SetNoMachineMachineForComponentType for that component type and clears the surface
 * id.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
	public class NetworkClientLoginHandler
	{
		private readonly ModalDialogManager modalDialogManager;
		/// <summary>
		/// Current login session, or null when no login dialog is pending.
		/// </summary>
		private LoginSessionData loginSessionData;
		private const string REMOTE = "REMOTE LOGIN";
		/// <summary>
		/// Id of the status dialog shown for a reassignment, or null when none is shown.
		/// </summary>
		private Guid? reassignmentDialogId;
		private readonly object syncLock = new object();

		/// <summary>
		/// Wires up all three event sources; the assigner client is used only to subscribe and is
		/// not kept.
		/// </summary>
		public NetworkClientLoginHandler(AssignerClient assignerClient, ModalDialogManager modalDialogManager)
		{
			assignerClient.ConnectionChanged += OnAssignerClientConnectionStateChanged;
			assignerClient.ServiceReassignmentStatusChanged += OnAssignerClientServiceReassignmentStatusChanged;

			this.modalDialogManager = modalDialogManager;

			NetworkAuthenticationClient.Instance.PasswordNeeded += OnPasswordNeeded;
		}

		/// <summary>
		/// Gets called when a new server/services reassignment is happening, show a modal dialog to
		/// let the user know the status of the connection process to the new server.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAssignerClientServiceReassignmentStatusChanged(object sender, AssignerClient.ClientReassignmentInfoEventArgs e)
		{
			// Any earlier status dialog is hidden on every status change, so at most one is ever
			// shown.
			if (reassignmentDialogId != null)
			{
				// Hide the other dialog
				modalDialogManager.HideDialog(reassignmentDialogId.Value);

				// We explicitly want to clear this so the event gets fired if more than one connection/reassignment attempt is made.
				reassignmentDialogId = null;
			}

			// A new status dialog opens only when the connection is not local and a reassignment
			// is in progress; otherwise the old one just stays closed.
			if (!e.ConnectedLocally && e.ReassignmentInProgress && !reassignmentDialogId.HasValue)
			{
				var dialog = new RequestData(DialogType.StatusUpdate, "Starting Connection", "Please Wait...")
				{
					DialogDisplayScope = NetworkDisplayScope.Local,
					DialogDisplayTarget = AppDisplayScope.CurrentApp
				};

				reassignmentDialogId = modalDialogManager.ShowDialog(dialog);
			}
		}

		private void OnAssignerClientConnectionStateChanged(object sender, AssignerClient.ConnectionChangedEventArgs e)
		{
			lock (syncLock)
			{
				// Only a lost connection matters. The pending login dialog is hidden and the
				// session dropped, so a late response for it fails the id check in
				// OnPasswordNeededResponseReceived.
				if (loginSessionData != null)
				{
					if (!e.Connected)
					{
						modalDialogManager.HideDialog(loginSessionData.RequestData.DialogId);
						loginSessionData = null;
					}
				}
			}
		}

		private void OnPasswordNeeded(object sender, PasswordNeededEventArgs e)
		{
			lock (syncLock)
			{
				// Further password requests while a dialog is open are ignored, so only the first
				// request's address and component type receive the answer.
				if (loginSessionData == null)
				{
					loginSessionData = CreateSessionData(e);

					modalDialogManager.ShowDialog(loginSessionData.RequestData);
				}
			}
		}

		private LoginSessionData CreateSessionData(PasswordNeededEventArgs e)
		{
			var sessionData = new LoginSessionData() { PasswordNeededEventArgs = e };

			// The dialog is shown on all network displays, unlike the reassignment status dialog,
			// which is local only.
			sessionData.RequestData = new RequestData(DialogType.UserNameAndPassword, REMOTE, String.Format("Enter password for server at {0}", e.IpAddress))
			{
				DialogDisplayScope = NetworkDisplayScope.All,
				DialogDisplayTarget = AppDisplayScope.CurrentApp
			};

			sessionData.RequestData.OnResponseReceived += OnPasswordNeededResponseReceived;
			return sessionData;
		}

		private void OnPasswordNeededResponseReceived(DialogResponseData responseData)
		{
			lock (syncLock)
			{
				// The DialogId check ties the response to the current session; a response for a
				// dialog that was hidden or replaced falls through to the else branch.
				if (loginSessionData != null && responseData.DialogId == loginSessionData.RequestData.DialogId)
				{
					if (responseData.Type == ResponseType.String)
					{
						NetworkAuthenticationClient.Instance.AddOrReplacePassword(loginSessionData.PasswordNeededEventArgs.IpAddress, loginSessionData.PasswordNeededEventArgs.ComponentType, responseData.ResponseString);
					}
					else if (responseData.Type == ResponseType.ModalDialogFailed)
					{
						NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(loginSessionData.PasswordNeededEventArgs.ComponentType);
						NetworkConnectionManager.Instance.ClearSurfaceId();
					}

					// The session is cleared for every response type, so the next PasswordNeeded
					// opens a fresh dialog. Response types other than the two above store nothing.
					loginSessionData = null;
				}
				else
				{
					Console.WriteLine("OnPasswordNeededResponseReceived: Login session data no longer exists.");
				}
			}
		}

		/// <summary>
		/// Pairs the triggering password request with the dialog shown for it.
		/// </summary>
		private class LoginSessionData
		{
			PasswordNeededEventArgs passwordNeededEventArgs;
			RequestData requestData;

			public PasswordNeededEventArgs PasswordNeededEventArgs
			{
				get { return passwordNeededEventArgs; }
				set { passwordNeededEventArgs = value; }
			}

			public RequestData RequestData
			{
				get { return requestData; }
				set { requestData = value; }
			}
		}
	}
}
