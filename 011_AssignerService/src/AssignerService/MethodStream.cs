/*
 * Declares only method signatures over PRIRORA.NetworkTypes values such as ServerLocation,
 * MsgEventArgs, FunctionId and AssignerBatchSend; what each call does comes from implementing
 * classes.
 */
namespace AssignerService
{
    using PRIRORA.NetworkTypes;

    public interface MethodStream
    {
        void ExitTreeNode(TreeNodeSerializer urlList);

        void DisconnectImage(int urlList);

        /// <summary>
        /// SelectActivity and OrderLine take identical parameter lists, so callers distinguish them
        /// only by which member they call.
        /// </summary>
        void SelectActivity(
            ServerLocation urlList,
            int cancelInitialized,
            MsgEventArgs parentVersion);

        void OrderLine(
            ServerLocation urlList,
            int cancelInitialized,
            MsgEventArgs parentVersion);

        /// <summary>
        /// The only member that returns a value.
        /// </summary>
        int InsertMenuItem(
            int urlList,
            int cancelInitialized,
            FunctionId parentVersion);

        void DetachBitmap(
            int urlList,
            int cancelInitialized,
            int parentVersion,
            FunctionId childUrl);

        void RebuildConfig(
            int urlList,
            AssignerBatchSend cancelInitialized);

        /// <summary>
        /// Receives the batch alongside both a server instance id and the client's own notion of
        /// the server location.
        /// </summary>
        void HandleBatchDisplay(
            int serverInstanceId,
            ServerLocation clientsIdeaOfServerLocation,
            AssignerBatchSend batch);

        void DisconnectSymbol(
            int urlList,
            ControlId cancelInitialized,
            FunctionId parentVersion,
            AssignerFunctionLocation childUrl);

        void InsertConfig(MsgEventArgs urlList);
    }
}
