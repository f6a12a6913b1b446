/*
 * A duplex WCF contract for browsing the group trees from another process. The request operations
 * return nothing, so node data and status text come back through the callback contract.
 * RootNodeType picks the function or control tree.
 */
using System.ServiceModel;
using PRIRORA.NetworkUtils;

namespace PRIRORA.AssignerGroups
{
   public enum RootNodeType
   {
      Function,
      Control
   }


   /// <summary>
   /// Clients must implement IGroupDebugCallbackService, which the service uses to push the replies
   /// to each request.
   /// </summary>
   [ServiceContract(Namespace = "http://PRIRORA.AssignerGroupDebugService",
       CallbackContract = typeof(IGroupDebugCallbackService))]
   public interface IGroupDebugService : IKeepAlive
   {
      [OperationContract]
      int GetVersion();

      [OperationContract]
      void Subscribe();

      [OperationContract]
      void Unsubscribe();

      [OperationContract]
      void RequestRootNode(RootNodeType rootNodeType);

      /// <summary>
      /// nodeGuid is a guid taken from node data received earlier for the same tree.
      /// </summary>
      [OperationContract]
      void RequestChildrenOf(RootNodeType rootNodeType, int nodeGuid);

      [OperationContract]
      void RequestDetailedData(RootNodeType rootNodeType, int nodeGuid);
   }

   [ServiceContract]
   public interface IGroupDebugCallbackService
   {
      [OperationContract]
      int GetVersion();

      /// <summary>
      /// Receives every kind of tree node through the shared base type, so the caller has to check
      /// the concrete type.
      /// </summary>
      [OperationContract]
      void HandleNodeData(GroupTreeNodeData nodeData);

      [OperationContract]
      void HandleStatusData(string statusData);
   }
}
