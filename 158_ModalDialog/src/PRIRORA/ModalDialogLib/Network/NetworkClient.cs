/*
 * Opens a duplex managed connection to the modal dialog relay service on a server of the given
 * component type and sends incoming callbacks to the supplied callback object. Connecting begins
 * as soon as the object is constructed.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib.Network {
    public class NetworkClient {
        /// <summary>
        /// Create a connected, AppBase managed client connected to the MDR
        /// </summary>
        public NetworkClient(IModalDialogServiceCallback callback, NetworkComponentType serverType) {
            // The bindings come from DialogService.GetServiceBindings, the same ones the relay
            // service opens with, so the client and the service use matching transports.
            ManagedClient = new ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback>(
                callback, serverType, typeof (IModalDialogRelayService).ToString(), true, DialogService.GetServiceBindings());
            ManagedClient.StartConnecting();
        }

        public ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback> ManagedClient {
            get;
            private set;
        }
    }
}
