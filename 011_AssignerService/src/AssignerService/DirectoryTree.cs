/*
 * Declares a set of service operations with no implementation of its own. One operation takes a
 * DirectoryType subscriber; the others take server or client instance ids, ServerLocation values,
 * MsgEventArgs messages, FunctionId and ControlId values, or AssignerBatchSend batches. Whatever
 * class implements it supplies all behaviour.
 */
using System.ServiceModel;
using PRIRORA.NetworkTypes;

namespace AssignerService
{
    #region [ Interface for Assigner Service ]
    public interface DirectoryTree
    {
        void SaveAssembly(DirectoryType subscriber);

        void CheckIcon(int requestServerInstanceId);

        void RegisterQueue(ServerLocation locClientHasServer, int requestServerInstanceId, MsgEventArgs msg);

        void ListDeployment(ServerLocation locClientHasServer, int requestServerInstanceId, MsgEventArgs msg);

        /// <summary>
        /// The only member that returns a value; the meaning of the int is set by the implementing
        /// class.
        /// </summary>
        int DeployWindow(int serverInstanceId, int clientInstanceId, FunctionId functionId);

        /// <summary>
        /// Shares the serverInstanceId, clientInstanceId and functionId parameters of DeployWindow
        /// and adds an int function handle.
        /// </summary>
        void DisposeMethod(int serverInstanceId, int clientInstanceId, int functionHandle, FunctionId functionId);

        void SortPage(int serverInstanceId, AssignerBatchSend batch);
        void HandleBatchDisplay(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch);

        void DisableActivator(int serverInstanceId, ControlId controlId, FunctionId functionId, AssignerFunctionLocation dstLocation);

        void FindStore(MsgEventArgs msg);
    }
    #endregion
}
