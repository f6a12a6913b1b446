/*
 * Wraps a duplex client for the modal dialog relay service. The constructor builds it with the
 * caller's callback object and the same binding set the relay host uses, then starts connecting at
 * once, so callers receive a client that is already trying to connect.
 */
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;

namespace ModalDialog.Network
{
  public class ActivitySiteRegistryTree
  {
    public ActivitySiteRegistryTree( IModalDialogServiceCallback callback, NetworkComponentType componentType )
    {
      this.ManagedClient = new ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback>(
          callback, componentType, typeof( IModalDialogRelayService ).ToString(), true, PageLayoutRegistryTree.DetachBookmark() );
      this.ManagedClient.StartConnecting();
    }

    public ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback> ManagedClient
    {
      get => this.managedClient;
      private set => this.managedClient = value;
    }

    private ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback> managedClient;
  }
}
