using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using SolteRen;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// A receive channel of a routing device: one object for each Dante API channel handle, until
    /// the device stops listing it.
    /// </summary>
    public sealed class RxChannel : SolteRen.Routing.RxChannel
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("RxChannel", SourceLevels.Information);

        private static readonly Dictionary<IntPtr, RxChannel> all = new Dictionary<IntPtr, RxChannel>();

        static RxChannel()
        {
            SetTrace(Trace);
        }

        private RxChannel(IntPtr channelHandle)
            : base(channelHandle)
        {
        }

        /// <summary>
        /// The channel for this handle: the existing one while it is valid, else a new one.
        /// </summary>
        internal static RxChannel GetOrBuild(IntPtr channelHandle)
        {
            lock (all)
            {
                if (!all.TryGetValue(channelHandle, out RxChannel channel) || channel.Invalidated)
                {
                    channel = new RxChannel(channelHandle);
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
        /// Gives the channel this name, on the runtime thread; false when the channel has no device
        /// to send it. NameChanged tells the change.
        /// </summary>
        public bool RequestSetName(SolteRen.Routing.ApplyStringRequest request)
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

        /// <summary>
        /// Places the channel in a slot of an RENSAVIA67 flow, on the runtime thread, as <see cref="RequestSetName"/>.
        /// </summary>
        public bool RequestSetRensavia67Subscription(SolteRen.Routing.Rensavia67SubscriptionRequest request)
        {
            return HostDevice?.EnqueueChannelWork(this, nameof(SetRensavia67Subscription), request) ?? false;
        }

        /// <summary>
        /// The transmit device and channel the channel is subscribed to; null for none.
        /// </summary>
        public void GetSubscriptionData(out string txDevice, out string txChannel)
        {
            txDevice = SubscriptionDeviceName;
            txChannel = SubscriptionChannelName;
        }

        /// <summary>
        /// Whether the channel is subscribed to this transmit channel of its device.
        /// </summary>
        public bool IsSubscribedTo(TxChannel txChannel)
        {
            GetSubscriptionData(out string txDevice, out string txChannelName);
            return txChannel != null && txDevice != null && txDevice == txChannel.HostDevice?.Names.BrowsedName && txChannelName == txChannel.Name;
        }

        /// <summary>
        /// Whether the channel is subscribed to this slot of the RENSAVIA67 flow of the valid SDP descriptor of this guid.
        /// </summary>
        public bool IsSubscribedTo(string sdpGuid, int slot)
        {
            ulong sessionId = 0;
            ushort subscribedSlot = 0;
            return GetRensavia67FlowSubscriptionData(ref sessionId, ref subscribedSlot) && subscribedSlot == slot
                && System.Linq.Enumerable.Any(SolteRen.Browsing.Sdp.GetAllValidSdpDescriptors(), sdp => sdp.Guid == sdpGuid && sdp.Session.Id == sessionId);
        }

        /// <summary>
        /// The SDP session id and slot of the RENSAVIA67 receive flow the channel is in; false when it is in none.
        /// </summary>
        public unsafe bool GetRensavia67FlowSubscriptionData(ref ulong sdpGuid, ref ushort slot)
        {
            dr_rxchannel* handle = GetHandle();
            if (handle == null)
                return false;
            dr_handle* flow = null;
            if (Module1.dr_device_rxflow_with_channel((dr_device*)GetHostDeviceHandle().ToPointer(), handle, &flow) != 0 || flow == null)
                return false;
            try
            {
                ulong sessionId;
                if (Module1.dr_rxflow_get_rensavia67_sdp_session_id(flow, &sessionId) != 0)
                    return false;
                sdpGuid = sessionId;
                slot = Module1.dr_rxchannel_get_flow_slot_id(handle);
                return true;
            }
            finally
            {
                Module1.dr_rxflow_release(&flow);
            }
        }

        public override unsafe ValueType Formats
        {
            get
            {
                dr_rxchannel* handle = GetHandle();
                return handle != null ? new FormatSet(Module1.dr_rxchannel_get_formats(handle)) : (ValueType)null;
            }
        }

        public override string DebugName
        {
            get { return string.Format("{0} RX {1} \"{2}\"", HostDevice?.DebugName, Index, Name); }
        }

        internal override unsafe bool Invalidated
        {
            get { return GetHandle() == null; }
        }

        public override string ToVerboseString()
        {
            return string.Format("{0} (id {1}, muted {2}, stale {3}, subscription \"{4}\", status {5})", DebugName, DanteId, MuteStatus, IsStale, SubscriptionName, SubscriptionStatus);
        }
    }
}
