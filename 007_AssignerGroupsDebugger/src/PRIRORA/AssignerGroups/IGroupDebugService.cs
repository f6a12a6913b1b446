/*
 * Declares a duplex contract for browsing the group trees: a client calls IGroupDebugService, and
 * the service side calls back through IGroupDebugCallbackService with GroupTreeNodeData objects
 * and status strings.
 */
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.AssignerGroups
{
    public enum RootNodeType
    {
        Function,
        Control
    }

    [ServiceContract]
    public interface IGroupDebugCallbackService
    {
        [OperationContract]
        int GetVersion();

        [OperationContract]
        void HandleNodeData(GroupTreeNodeData nodeData);

        [OperationContract]
        void HandleStatusData(string statusData);
    }

    [ServiceContract(Namespace = "http://PRIRORA.AssignerGroupDebugService", CallbackContract = typeof(IGroupDebugCallbackService))]
    public interface IGroupDebugService : IKeepAlive
    {
        [OperationContract]
        int GetVersion();
        
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void Unsubscribe();

        /// <summary>
        /// These requests return void, so any answer has to arrive through the callback contract,
        /// as HandleNodeData or HandleStatusData.
        /// </summary>
        [OperationContract]
        void RequestRootNode(RootNodeType rootNodeType);

        [OperationContract]
        void RequestChildrenOf(RootNodeType rootNodeType, int nodeGuid);

        [OperationContract]
        void RequestDetailedData(RootNodeType rootNodeType, int nodeGuid);
    }
}
