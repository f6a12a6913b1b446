using ProtoBuf;
using System.ServiceModel;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.AssignerService {

    /// <summary>
    /// The service working as a daemon, distributing to either itself, proxies or both depending on function.
    /// 
    /// Requires split configurations/ instances, one processing every incoming call (to update console) and
    /// one to handle the proxy comms
    /// </summary>
    [ServiceContract(Namespace = "http://assigner.example",
                     Name = "TheAssignerService",
                     SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IAssignerServiceCallback))]
    [ProtoBuf.ProtoContract]
    public interface IAssignerService : IDuplexKeepAlive {

        /// <summary>
        /// Whoever connects will send their version info to the Server
        /// </summary>
        [OperationContract(IsInitiating = true)]
        int AssignerServiceVersion();

        /// <summary>
        /// One-way and non-initiating: the session must already have been opened by
        /// AssignerServiceVersion or UpdateSubscription, and the caller gets no reply or fault.
        /// </summary>
        [OperationContract(IsInitiating = false, IsOneWay = true)]
        void SendMessage(string mess);

        /// <summary>
        /// !1 !0a qdown gain Input [1024]
        /// !1 !0a qdown green LED Output
        /// !1 !0b 0 MenuList
        /// !0
        /// </summary>
        [OperationContract(IsInitiating = true)]
        ServerSubscriptionReplyArgs UpdateSubscription(ClientSubscriptionRequestArgs clientArgs);

        /// <summary>
        /// P4 proxy call - to create a control handle that will be reflected to all clients
        /// </summary>
        [OperationContract(IsInitiating = false)]
        int CreateProxyControl(int clientInstanceId, int functionHandle, FunctionId functionId);

        /// <summary>
        /// One-way so a client sending input is not blocked waiting on processing; any results come
        /// back through the callback contract.
        /// </summary>
        [OperationContract(IsInitiating = false, IsOneWay = true)]
        void BatchInput(int clientInstanceId, AssignerBatchSend batch);

        /// <summary>
        /// For P4 client
        /// </summary>
        [OperationContract(IsInitiating = false)]
        long GetServerTicks(long clientTicks);


        /// <summary>
        /// P4 client uses to signal to server not to expire them - should really be
        /// You Tell Severs someone's out there.
        /// </summary>
        [OperationContract(IsInitiating=false, IsOneWay=true)]
        void TellSeverWereAlive(int clientInstanceId);
    }

    #region -------------------------------------------------------- Callback definition

    /// <summary>
    /// Callback contract bound to the service by CallbackContract, so every method here is invoked
    /// by the server on a connected client's session.
    /// </summary>
    [ServiceContract]
    public interface IAssignerServiceCallback : IKeepAlive {

        /// <summary>
        /// Request-reply, so the server waits for the client's answer, unlike the one-way callbacks
        /// below.
        /// </summary>
        [OperationContract]
        int AssignerServiceCallbackVersion();

        /// <summary>
        /// This is not for function specific display - e.g. encoder or LED
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReturnMessage(string mess);

        /// <summary>
        /// Every callback carries the server instance id and the client's idea of the server
        /// location, letting a client tell which server and location a reply belongs to.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReturnProxyDisplayMessage(int serverInstanceId,
                                        ServerLocation clientsIdeaOfServerLocation,
                                        int functionHandle,
                                        MsgEventArgs e);

        [OperationContract(IsOneWay = true)]
        void ReturnProxyAllDisplayMessage(int serverInstanceId,
                                            ServerLocation clientsIdeaOfServerLocation,
                                            int functionHandle,
                                            MsgEventArgs e);

        [OperationContract(IsOneWay = true)]
        void ReturnBatch(int serverInstanceId,
                            ServerLocation clientsIdeaOfServerLocation,
                            AssignerBatchSend batch);


        /// <summary>
        /// Carries no batch, only which server and location to resynchronise with.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation);
    }
    #endregion

}
