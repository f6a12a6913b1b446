/*
 * Sets up an internal stream for OrderActivity on the node of its source host. On success the
 * stream is deployed to ClosePage and State is set to Ok; otherwise State names the step that
 * failed.
 */
namespace PRIRORA.RoutingEngine {
    using PRIRORA.RoutingEngine.Streaming;

    internal sealed class MemoryServiceConditionSet : ActivityCollectionConditionSet {
        public MemoryServiceConditionSet(IStreamingContext context, Path path) : base(context, path) {
            AddXmlFile();
        }

        protected override bool GenerateToolbar() {
            StreamingNode node = ViewDialog(OrderActivity.Source.HostID);
            if (node == null) {
                State = Result.UnknownNode;
                return false;
            }

            InternalStream stream = node.AttachDialog(OrderActivity);

            if (stream == null) {
                // Only a dynamic node gets a second try, through its stream builder with the local
                // host's ID.
                if (!(node is DynamicStreamingNode dynamicNode)) {
                    State = Result.UnknownStream;
                    return false;
                }
                // The dynamic node does not have a stream for the stream's signal.
                SolraLor.HostID localHost = SearchProject.NetManager.LocalId;
                stream = dynamicNode.StreamBuilder.AttachDialog(localHost, OrderActivity);
                if (stream == null) {
                    State = Result.InsufficientResources;
                    return false;
                }
            }

            ClosePage.DeployCommand(stream);
            State = Result.Ok;
            return true;
        }
    }
}
