/*
 * Turns browser node notifications into three events: device changes, channel changes and
 * per-channel label changes. Detected and modified nodes go into a Batcher that is created on
 * first use and whose callback, OnChannelNodesChanged, receives them as arrays and sorts them by
 * kind. Removals bypass the batcher and raise their event directly. DebugName is copied to the
 * batcher once it exists and becomes its name when it is created. Dispose only detaches the event
 * subscribers.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;

using SolteRen.Browsing;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    public sealed class BrowsedDeviceNodeChangeHandler : IDisposable
    {
        public string DebugName
        {
            get { return debugName; }
            set
            {
                if (debugName == value)
                    return;
                debugName = value;
                if (nodeBatcher != null)
                    nodeBatcher.Name = debugName;
            }
        }

        public System.Diagnostics.TraceSource TraceSource
        {
            get { return traceSource; }
        }

        PRIRORA.UtilsLib.Batcher<PRIRORA.DanteDotNet.Browsing.NodeSpecification> NodeBatcher
        {
            // The batcher is built on the first detection or modification, so a handler that only
            // ever sees removals never creates one; the debugName current at that moment becomes
            // its name.
            get { return nodeBatcher ?? (nodeBatcher = CreateNodeBatcher ()); }
        }

        public event System.EventHandler<PRIRORA.DanteDotNet.Browsing.NodesEventArgs> DeviceChanged;

        public event System.EventHandler<PRIRORA.DanteDotNet.Browsing.NodesEventArgs> ChannelsChanged;

        public event System.EventHandler<PRIRORA.TempestDante.BrowsedChannelEventArgs> LabelsOfChannelChanged;

        public void HandleNodeDetected (PRIRORA.DanteDotNet.Browsing.NodeSpecification node)
        {
            NodeBatcher.AddData (node);
        }

        public void HandleNodeModified (PRIRORA.DanteDotNet.Browsing.NodeSpecification node)
        {
            NodeBatcher.AddData (node);
        }

        public void HandleNodeRemoved (PRIRORA.DanteDotNet.Browsing.NodeSpecification node)
        {
            if (node.SpecifiesDevice) {
                // no-op
            } else if (node.SpecifiesLabel) {
                // a removed label does not necessarily imply that the device has gone away
                OnLabelsOnChannelChanged (node.Channel);
            } else {
                // Any removed node that names neither a device nor a label is reported as a
                // channel change, wrapped in a one-element array.
                OnChannelsChanged (new PRIRORA.DanteDotNet.Browsing.NodesEventArgs (new PRIRORA.DanteDotNet.Browsing.NodeSpecification [] { node }));
            }
        }

        /// <summary>
        /// Events are raised in a fixed order: devices first, then channels, then one label event
        /// per distinct channel.
        /// </summary>
        void OnChannelNodesChanged (PRIRORA.DanteDotNet.Browsing.NodeSpecification [] nodes)
        {
            var deviceNodes      = nodes.Where (n => n.SpecifiesDevice).ToArray ();
            var channelNodes     = nodes.Where (n => n.SpecifiesChannel).ToArray ();
            var labelsOfChannels = nodes.Where (n => n.SpecifiesLabel).ToArray ();

            if (deviceNodes.Length > 0)
                OnDeviceChanged (new PRIRORA.DanteDotNet.Browsing.NodesEventArgs (deviceNodes));

            if (channelNodes.Length > 0)
                OnChannelsChanged (new PRIRORA.DanteDotNet.Browsing.NodesEventArgs (channelNodes));

            // GroupBy collapses label nodes that share a Channel, so for example five label nodes
            // on two channels raise two LabelsOfChannelChanged events, each carrying only the
            // channel and not the label nodes.
            var channels = labelsOfChannels.GroupBy (n => n.Channel).Select (g => g.Key).ToArray ();
            if (channels.Length > 0)
                foreach (var channel in channels)
                    OnLabelsOnChannelChanged (channel);
        }

        void OnDeviceChanged (PRIRORA.DanteDotNet.Browsing.NodesEventArgs e)
        {
            // Copying the delegate to a local stops a concurrent unsubscribe from nulling it
            // between the check and the call; the other two raisers use the same pattern.
            var handler = DeviceChanged;
            if (handler != null)
                handler (this, e);
        }

        void OnChannelsChanged (PRIRORA.DanteDotNet.Browsing.NodesEventArgs e)
        {
            var handler = ChannelsChanged;
            if (handler != null)
                handler (this, e);
        }

        void OnLabelsOnChannelChanged (SolteRen.Browsing.Channel channel)
        {
            var handler = LabelsOfChannelChanged;
            if (handler != null)
                handler (this, new PRIRORA.TempestDante.BrowsedChannelEventArgs (channel));
        }

        public void Dispose ()
        {
            Dispose (true);
        }

        /// <summary>
        /// Setting the events to null detaches every subscriber at once; nothing else is released
        /// here.
        /// </summary>
        void Dispose (bool disposing)
        {
            if (disposing) {
                DeviceChanged = null;
                ChannelsChanged = null;
                LabelsOfChannelChanged = null;
            }
        }

        public BrowsedDeviceNodeChangeHandler
        (
            System.Diagnostics.TraceSource traceSource
        )
        {
            this.traceSource = traceSource;
        }

        PRIRORA.UtilsLib.Batcher<PRIRORA.DanteDotNet.Browsing.NodeSpecification> CreateNodeBatcher ()
        {
            // TotalMilliseconds of the 250 ms period is 250.0, which is truncated to 250 for the
            // Batcher constructor.
            var periodMilliseconds = (int) batchPeriod.TotalMilliseconds;
            return new PRIRORA.UtilsLib.Batcher<PRIRORA.DanteDotNet.Browsing.NodeSpecification> (debugName, TraceSource, OnChannelNodesChanged, periodMilliseconds);
        }

        static readonly System.TimeSpan batchPeriod = System.TimeSpan.FromMilliseconds (250);
        PRIRORA.UtilsLib.Batcher<PRIRORA.DanteDotNet.Browsing.NodeSpecification> nodeBatcher;
        readonly System.Diagnostics.TraceSource traceSource;
        /// <summary>
        /// Starts empty rather than null, so a batcher created before DebugName is set still gets a
        /// non-null name.
        /// </summary>
        string debugName = string.Empty;
    }
}
