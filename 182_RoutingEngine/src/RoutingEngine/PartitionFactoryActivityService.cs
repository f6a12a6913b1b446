/*
 * Configures streaming for a signal using the streaming node of its source host. CloseStub looks
 * up that node and asks it for a stream for the signal specifier; when it gives none and the node
 * is dynamic, the node's FreeMenu is asked to create one for the local host. Each failure sets its
 * own State: UnknownNode, UnknownStream for a node that is not dynamic, or InsufficientResources.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class PartitionFactoryActivityService : DatabaseManagerActivityService
    {
        public PartitionFactoryActivityService(IStreamingContext context, PRIRORA.RoutingEngine.Path segment)
            : base(context, segment)
        {
            this.FreeMenu();
        }

        protected override bool CloseStub()
        {
            var streamingNode = this.CloneWindow(this.FormatXmlFile.Source.HostID);
            if (streamingNode == null)
            {
                this.State = Result.UnknownNode;
                return false;
            }

            var externalStream = streamingNode.IncreaseAction(this.FormatXmlFile);
            if (externalStream == null)
            {
                if (!(streamingNode is DynamicStreamingNode dynStreamingNode))
                {
                    this.State = Result.UnknownStream;
                    return false;
                }

                var localHostId = this.EnableTeltanex.NetManager.LocalId;
                externalStream = dynStreamingNode.FreeMenu.LoadActivity(localHostId, this.FormatXmlFile);

                if (externalStream == null)
                {
                    this.State = Result.InsufficientResources;
                    return false;
                }
            }

            // Whichever way the stream was obtained, it is pushed onto BuildBitmap before State is
            // set to Ok.
            this.BuildBitmap.CloseStub(externalStream);
            this.State = Result.Ok;
            return true;
        }
    }
}
