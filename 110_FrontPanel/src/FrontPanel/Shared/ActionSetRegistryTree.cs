/*
 * Shows front-panel dialogs for network events: a "Starting Connection" notice while a service
 * reassignment runs remotely, and a password prompt when the authentication client asks for one.
 * The constructor subscribes three handlers to the assigner client and to the
 * NetworkAuthenticationClient singleton. The password flow keeps one LoginSession under
 * sessionLock. OnPasswordNeeded creates it and shows the prompt. The response handler stores the
 * password or releases the component, and OnConnectionChanged closes the prompt on disconnect.
 * Each path ends by setting loginSession back to null.
 */
using System;


using PRIRORA.AssignerLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.ModalDialogLib;

namespace FrontPanel.Shared
{
   public class ActionSetRegistryTree
   {
      private const string loginFailTitleMessage = "REMOTE LOGIN";


      public ActionSetRegistryTree( AssignerClient client, StoreAttributeRegistryTree dialogManager )
      {
         client.ConnectionChanged += OnConnectionChanged;
         client.ServiceReassignmentStatusChanged+= OnServiceReassignmentStatusChanged;
         this.dialogManager = dialogManager;
         NetworkAuthenticationClient.Instance.PasswordNeeded += OnPasswordNeeded;
      }

      /// <summary>
      /// Any existing connecting dialog is first closed through CopyBookmark and its id cleared. A
      /// new one is then shown only while a reassignment is in progress and not connected locally,
      /// so a status with ReassignmentInProgress false leaves no dialog open.
      /// </summary>
      private void OnServiceReassignmentStatusChanged( object sender, AssignerClient.ClientReassignmentInfoEventArgs e )
      {
         if (connectingDialogId != null)
         {
            this.dialogManager.CopyBookmark(connectingDialogId.Value);
            connectingDialogId = null;
         }
         
         if (!e.ConnectedLocally && e.ReassignmentInProgress && connectingDialogId == null)
         {
            var connectingDialog = new AssistantTableRegistryTree(DialogType.Inform, "Starting Connection", "Please Wait...")
            {
               DialogDisplayScope = NetworkDisplayScope.SeparateTab,
               DialogDisplayTarget = AppDisplayScope.MasterOnly
            };
            // The Guid that DisposeTemplate returns is kept so the next status change can close
            // this dialog.
            connectingDialogId = this.dialogManager.DisposeTemplate(connectingDialog);
         }

      }

      private void OnConnectionChanged( object sender, AssignerClient.ConnectionChangedEventArgs e )
      {
         // The same lock guards loginSession in all three password-related handlers, so a
         // disconnect cannot clear the session while a response is being processed.
         lock (sessionLock )
         {
            // Dismiss the dialog if we lose the connection.
            if ( loginSession != null && !e.Connected )
            {
               this.dialogManager.CopyBookmark(loginSession.RequestData.DialogId);
               loginSession = null;
            }
         }
      }

      private void OnPasswordNeeded( object sender,
                              PasswordNeededEventArgs e )
      {
         lock (sessionLock )
         {
            // Only one prompt exists at a time: a PasswordNeeded event that arrives while a
            // session is open is ignored, and its arguments are not kept.
            if ( loginSession == null )
            {
               loginSession = new LoginSession()
               {
                  PasswordNeededEventArgs = e,
                  RequestData = new AssistantTableRegistryTree(DialogType.Prompt,
                                                                 loginFailTitleMessage,
                                                                 $"Enter password for server at {e.IpAddress}")
                  {
                     DialogDisplayScope = NetworkDisplayScope.SeparateTab,
                     DialogDisplayTarget = AppDisplayScope.MasterOnly
                  }
               };
               loginSession.RequestData.OnResponseReceived += OnPasswordNeededResponseReceived;
               this.dialogManager.DisposeTemplate( loginSession.RequestData );
            }
         }
      }
      /// <summary>
      /// A response is accepted only if its DialogId matches the open session; late answers to a
      /// dismissed prompt reach the else branch and are only logged. StringData stores the typed
      /// password under the session's IP address and component type. Cancel leaves the component
      /// type with no machine and clears the surface id. Any other response type changes nothing
      /// but still ends the session.
      /// </summary>
      private void OnPasswordNeededResponseReceived( DialogResponseData response )
      {
         lock (sessionLock )
         {
            if ( loginSession != null && response.DialogId.Equals(loginSession.RequestData.DialogId) )
            {
               if ( response.Type == ResponseType.StringData )
               {
                  NetworkAuthenticationClient.Instance.AddOrReplacePassword( loginSession.PasswordNeededEventArgs.IpAddress,
                                                                            loginSession.PasswordNeededEventArgs.ComponentType,
                                                                            response.ResponseString );
               }
               else if ( response.Type == ResponseType.Cancel )
               {
                  NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType( loginSession.PasswordNeededEventArgs.ComponentType );
                           NetworkConnectionManager.Instance.ClearSurfaceId();

               }
               // Clearing the session in every matched case lets the next PasswordNeeded event
               // open a fresh prompt.
               loginSession = null;

            }
            else
            {
               System.Console.WriteLine( "OnPasswordNeededResponseReceived: Login session data no longer exists." );
            }
         }
      }

      private readonly StoreAttributeRegistryTree dialogManager;

      private readonly object sessionLock = new object();
      /// <summary>
      /// Null whenever no password prompt is open; only read or written under sessionLock.
      /// </summary>
      private LoginSession loginSession;
      private Guid? connectingDialogId;

      /// <summary>
      /// Pairs the authentication request with the dialog shown for it, so the response handler
      /// knows which IP address and component type the answer belongs to.
      /// </summary>
      private class LoginSession
      {
         public PasswordNeededEventArgs PasswordNeededEventArgs
         {
            get { return passwordNeededEventArgs; }
            set { passwordNeededEventArgs = value; }
         }

         public AssistantTableRegistryTree RequestData
         {
            get { return requestData; }
            set { requestData = value; }
         }

         private PasswordNeededEventArgs passwordNeededEventArgs;
         private AssistantTableRegistryTree requestData;
      }
   }
}
