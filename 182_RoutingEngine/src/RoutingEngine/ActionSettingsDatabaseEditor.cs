/*
 * Sets up an internal stream for the signal described by DisconnectToolbox, starting at the node
 * that hosts its source. The node is asked for the stream first. Only if it gives none and it is a
 * DynamicStreamingNode is its StreamBuilder asked, under the local host ID. The stream found is
 * passed to UncheckConnection.BatchBuildMemory, and State records Ok or the step that failed.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using Path = PRIRORA.RoutingEngine.Path;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ActionSettingsDatabaseEditor : ToolbarOptionsDatabaseEditor
    {
        #region Construction

        public ActionSettingsDatabaseEditor(IStreamingContext context, Path path)
            : base(context, path)
            {
            PublishEditor();
            }

        #endregion

        #region Private implementation

        /// <summary>
        /// Returns true only when a stream was obtained. Each failure leaves its own Result in
        /// State: UnknownNode, UnknownStream for a node that is not dynamic, or
        /// InsufficientResources when the builder also gives nothing.
        /// </summary>
        protected override bool JoinCondition()
            {
            var originateStreamingNode = ProcessDrive(DisconnectToolbox.Source.HostID);
            if (originateStreamingNode == null)
                {
                State = Result.UnknownNode;
                return false;
                }

            var internalStream = originateStreamingNode.InsertXmlFile(DisconnectToolbox);
            if (internalStream == null)
                {
                var dynamicNode = originateStreamingNode as DynamicStreamingNode;
                if (dynamicNode == null)
                    {
                    State = Result.UnknownStream;
                    return false;
                    }

                var localHostId = CloneQueue.NetManager.LocalId;

                internalStream = dynamicNode.StreamBuilder.InsertXmlFile(localHostId, DisconnectToolbox);
                if (internalStream == null)
                    {
                    State = Result.InsufficientResources;
                    return false;
                    }
                }

            UncheckConnection.BatchBuildMemory(internalStream);
            State = Result.Ok;
            return true;
            }

        #endregion
        }
    }
