/*
 * Defines the duplex WCF contract for the relay. Clients call Subscribe, UpdateDialogs and
 * DialogResponse, and the relay sends dialog lists and responses back through the callback
 * contract.
 */
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkServiceManagerLib;

namespace PRIRORA.ModalDialogLib.Network {
    #region Client Interface and CallBack
    /// <summary>
    /// Service contract of the modal dialog relay service.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.ModalDialogLib", CallbackContract = typeof(IModalDialogServiceCallback))]
    public interface IModalDialogRelayService : IKeepAlive {
        /// <summary>
        /// The relay stores the caller's operation context, which it later uses to send callbacks
        /// to that client.
        /// </summary>
        [OperationContract]
        void Subscribe(ClientIdentification client);

        [OperationContract]
        void UpdateDialogs(ClientIdentification client, DialogListData data);
        [OperationContract]
        void DialogResponse(ClientIdentification client, DialogResponseData data);
    }
    #endregion

    /// <summary>
    /// Callback interface implemented by clients of the service
    /// </summary>
    public interface IModalDialogServiceCallback {
        /// <summary>
        /// This call is one-way, so the relay does not wait for a reply while it loops over
        /// clients.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReturnDialogs(DialogListData dialogListData);

        [OperationContract(IsOneWay = true)]
        void ReturnResponse(DialogResponseData responseData);
    }
}
