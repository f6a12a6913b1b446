using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using SolteRen;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// A transmit channel of a routing device: one object for each Dante API channel handle, until
    /// the device stops listing it.
    /// </summary>
    public sealed class TxChannel : SolteRen.Routing.TxChannel
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("TxChannel", SourceLevels.Information);

        private static readonly Dictionary<IntPtr, TxChannel> all = new Dictionary<IntPtr, TxChannel>();

        static TxChannel()
        {
            SetTrace(Trace);
        }

        private TxChannel(IntPtr channelHandle)
            : base(channelHandle)
        {
        }

        /// <summary>
        /// The channel for this handle: the existing one while it is valid, else a new one.
        /// </summary>
        internal static TxChannel GetOrBuild(IntPtr channelHandle)
        {
            lock (all)
            {
                if (!all.TryGetValue(channelHandle, out TxChannel channel) || channel.Invalidated)
                {
                    channel = new TxChannel(channelHandle);
                    all[channelHandle] = channel;
                }

                return channel;
            }
        }

        /// <summary>
        /// The routing device the channel belongs to; null once the channel is invalidated.
        /// </summary>
        public RoutingDevice HostDevice
        {
            get { return SolteRen.Routing.Device.GetByHandle(GetHostDeviceHandle()) as RoutingDevice; }
        }

        /// <summary>
        /// Makes the label the channel's only label, on the runtime thread; false when the channel
        /// has no device to send it. <see cref="SolteRen.Routing.TxChannel.LabelsChanged"/> tells
        /// the change.
        /// </summary>
        public bool RequestSetLabel(ApplyStringRequest request)
        {
            return HostDevice?.EnqueueChannelWork(this, nameof(SetLabel), request) ?? false;
        }

        public bool RequestRemoveLabel(BlankRequest request)
        {
            return HostDevice?.EnqueueChannelWork(this, nameof(RemoveLabel), request) ?? false;
        }

        /// <summary>
        /// Gives the channel this name, on the runtime thread; false when the channel has no device
        /// to send it. NameChanged tells the change.
        /// </summary>
        public bool RequestSetName(ApplyStringRequest request)
        {
            return HostDevice?.EnqueueChannelWork(this, nameof(SetName), request) ?? false;
        }

        /// <summary>
        /// Gives the channel back its default name, as <see cref="RequestSetName"/>.
        /// </summary>
        public bool RequestRemoveName(BlankRequest request)
        {
            return HostDevice?.EnqueueChannelWork(this, nameof(RemoveName), request) ?? false;
        }

        public override string DebugName
        {
            get { return string.Format("{0} TX {1} \"{2}\"", HostDevice?.DebugName, Index, Name); }
        }

        internal override bool Invalidated
        {
            get { return GetId() == IntPtr.Zero; }
        }

        public override void RefreshProperties()
        {
            RefreshName();
            RefreshLabels();
        }

        public override string ToVerboseString()
        {
            return string.Format("{0} (default \"{1}\", id {2}, enabled {3}, muted {4}, stale {5})", DebugName, DefaultName, DanteId, IsEnabled, MuteStatus, IsStale);
        }
    }
}
