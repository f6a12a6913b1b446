/*
 * WCF duplex contract: identified clients subscribe and send dialog lists and responses; the
 * service pushes both back through the one-way callback interface.
 */
using System.ServiceModel;
using PRIRORA.NetworkUtils;

namespace PRIRORA.ModalDialogLib
{
  /// <summary>
  /// CallbackContract requires a duplex-capable binding and a client callback instance.
  /// </summary>
  [ServiceContract(Namespace="http://PRIRORA.ModalDialogLib", CallbackContract = typeof(IModalDialogServiceCallback))]
  public interface IModalDialogRelayService : IKeepAlive
  {
    [OperationContract]
    void Subscribe(ClientIdentification client);

    [OperationContract]
    void UpdateDialogs(ClientIdentification client, DialogListData data);

    [OperationContract]
    void DialogResponse(ClientIdentification client, DialogResponseData data);
  }

  public interface IModalDialogServiceCallback
  {
    [OperationContract(IsOneWay = true)]
    void ReturnDialogs(DialogListData dialogListData);

    [OperationContract(IsOneWay = true)]
    void ReturnResponse(DialogResponseData responseData);
  }

}
