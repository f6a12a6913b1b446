/*
 * Configures an internally streamed signal by looking up the source host's node and asking it for
 * a stream for the dialog. If that node returns none but is a dynamic streaming node, its stream
 * builder makes one on the local host instead. The stream is then published onto the view path.
 * Each failure records its own Result in State.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ActivatorInvokerGroupAttribute : FormServiceGroupAttribute
    {
        public ActivatorInvokerGroupAttribute(IStreamingContext context, Path path)
            :
                base(context, path)
        {
            this.UpdateBitmap();
        }

        protected override bool ShowTreeNode()
        {
            var node = this.CloseFile(this.OrderDialog.Source.HostID);
            if (node == null)
            {
                this.State = Result.UnknownNode;
                return false;
            }

            var stream = node.DeployControl(this.OrderDialog);
            if (stream == null)
            {
                // A null stream can only be recovered for dynamic nodes; any other node type ends
                // with UnknownStream.
                var dynamicNode = node as DynamicStreamingNode;
                if (dynamicNode == null)
                {
                    this.State = Result.UnknownStream;
                    return false;
                }

                var localHost = ShowAssembly.NetManager.LocalId;
                stream = dynamicNode.StreamBuilder.PublishGroup(localHost, this.OrderDialog);
                if (stream == null)
                {
                    this.State = Result.InsufficientResources;
                    return false;
                }
            }

            this.ViewPath.PublishGroup(stream);
            this.State = Result.Ok;
            return true;
        }
    }
}
