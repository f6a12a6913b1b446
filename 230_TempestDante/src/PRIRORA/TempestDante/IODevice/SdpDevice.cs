using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using Sdp = SolteRen.Browsing.Sdp;
using MenuOptionsDriveConverter = PRIRORA.TempestDante.IODevice.NodeNetworkStatusExtensions;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Wraps one I/O Net host fed by an SDP stream. The host carries one audio subhost, one chassis
    /// slot, one I/O per stream channel and one component per I/O.
    /// </summary>
    public class SdpDevice
    {
        #region const, static and readonly

        /// <summary>
        /// Trace Token for the class
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SdpDevice", SourceLevels.All);

        /// <summary>
        /// IO Device Classification for SDP (Session Description Protocol) devices.
        /// </summary>
        public static readonly PRIRORA.NetworkTypes.IODevice.Classification Classification = new PRIRORA.NetworkTypes.IODevice.Classification("RTP SDP", false);

        /// <summary>
        /// Index of the single component on each I/O.
        /// </summary>
        private const ushort ComponentId = 1;

        /// <summary>
        /// Name of the single component on each I/O.
        /// </summary>
        private const string DefaultComponentHmiName = "1";

        /// <summary>
        /// Minimum version of the I/O and component domains.
        /// </summary>
        private const uint ComponentMinimumVersion = 1;

        #endregion const, static and readonly

        /// <summary>
        /// I/O Net Host of the device.
        /// </summary>
        private readonly Host host;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sdp">SDP which contains an advertisement of an SDP host.</param>
        public SdpDevice(Sdp sdp)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Integrating from SDP {0}", sdp);
            // The host is looked up by device ID first, so a stream seen again reuses its host
            // instead of registering a duplicate. Its name and channel count come from this SDP.
            host = GetOrCreateHost(sdp.Session.Name, new DeviceID(sdp.Guid), sdp.Session.StreamNumChannels);
            // A device built from an SDP is online, because the SDP was just received. The
            // constructor that takes only a host marks it offline instead.
            Host.NetStatus = NetworkStatus.Online;

            NetworkTypes.SampleRate? sampleRate = NetworkTypes.SampleRateHelper.ConvertToSampleRate(sdp.Session.StreamSampleRate);

            // An unsupported rate leaves the host's previous sample rate unchanged. Only a warning
            // is traced.
            if (sampleRate != null)
            {
                Host.AudioSampleRate = sampleRate.Value;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, "{0} has unsupported sample rate: {1}", sdp, sdp.Session.StreamSampleRate);
            }

            // Both constructors end by placing the host in the default device group, so every
            // SdpDevice is grouped the same way.
            AssignToDefaultGroup();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host">I/O Net Host of the device.</param>
        public SdpDevice(Host host)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Integrating from host {0}", host);
            this.host = host;
            // A device restored from an existing host has no live SDP yet, so it starts offline
            // until UpdateFromSdp sets its status.
            Host.NetStatus = NetworkStatus.Offline;
            AssignToDefaultGroup();
        }

        /// <summary>
        /// Creates a new SdpDevice or reuses an existing one.
        /// </summary>
        /// <param name="name">SDP session name.</param>
        /// <param name="deviceId">Device ID of the SDP host.</param>
        /// <param name="channelCount">Number of channels in the stream.</param>
        /// <returns>Host re-used or newly created.</returns>
        private Host GetOrCreateHost(string name, DeviceID deviceId, int channelCount)
        {
            NetManager netManager = NetManager.Instance;
            Host host = null;

            // HostID.Default means no host is known for this device ID. In that case the lookup is
            // skipped and a new host is created.
            HostID hostId = netManager.Hosts.GetHostId(deviceId);

            if (hostId != HostID.Default)
            {
                host = netManager.Hosts.GetHostById(hostId);
            }

            // This also covers a known ID whose host is no longer found by GetHostById.
            if (host == null)
            {
                host = new Host(name, deviceId, Classification);

                // Register returns the problems it found, so any element means the registration
                // failed. The host is still returned and its subhost is still built.
                if (netManager.Domains.Register(host).Any())
                {
                    trace.TraceEvent(TraceEventType.Error, "Failed to register SDP device's I/O Net Host \"{0}\"", host);
                }
            }

            // This runs for reused hosts too, so the domain tree is rebuilt with the current
            // channel count.
            BuildSubHost(host, channelCount);

            return host;
        }

        /// <summary>
        /// Builds I/O SDP net nodes infrastructure if not already build
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="ioCount">The number of I/O channels.</param>
        private static void BuildSubHost(Host host, int ioCount)
        {
            //
            // SubHost ID 1, the audio subhost for SDP sources
            //
            const ushort subHostIndex = 1;

            //
            // We create a SubHost per SDP device.
            //
            string subHostName = SubHostId.Audio.ToDescription();
            // The subhost address is nested under the host at index 1, so a subhost registered
            // earlier can be found by its address.
            Address existingAddress = host.Address.CreateNested(subHostIndex, NetworkTypes.RoutingAssignerArgs.IoStyle.None);
            SubHost subHost = NetManager.Instance.Domains.GetDomain(existingAddress) as SubHost;
            bool entryAlreadyExisted = subHost != null;

            if (subHost == null)
            {
                subHost = new SubHost(host, subHostIndex, subHostName);
            }
            // The tree collects the slot, I/Os and components so they can be registered
            // parent-first after the subhost.
            var tree = new DomainTree();

            // A new tree is built on every call. For a subhost that already existed, nothing in
            // the tree is registered, so new I/Os are only added for a new subhost.
            BuildSlot(subHost, ioCount, tree);

            //
            // Only register if this is a new subhost.
            //
            if (!entryAlreadyExisted)
            {
                // The order is subhost, then slots, then I/Os, then components. Registering a
                // child before its parent would break change notifications.
                NetManager.Instance.Domains.Register(subHost);

                //
                // We register the whole of the tree so that it will notify about changes in the correct order.
                //
                foreach (var slot in tree.Slots)
                {
                    NetManager.Instance.Domains.Register(slot);
                }

                foreach (var io in tree.Ios)
                {
                    NetManager.Instance.Domains.Register(io);
                }

                foreach (var component in tree.Components)
                {
                    NetManager.Instance.Domains.Register(component);
                }
            }
        }

        private static void BuildSlot(SubHost subHost, int ioCount, DomainTree tree)
        {
            //
            // The slot always acts as a chassis slot, with a single slot assumed.
            //
            const ushort slotIndex = 1;
            string slotName = PRIRORA.IODevice.DeviceIOCollection.IoSlotId.Input.ToString();
            // The slot sits at index 1 under the subhost, so there is always exactly one slot.
            Address existingAddress = subHost.Address.CreateNested(slotIndex, NetworkTypes.RoutingAssignerArgs.IoStyle.None);
            Slot slot = subHost.Get(existingAddress) as Slot;

            if (slot == null)
            {
                slot = new Slot(subHost, slotIndex, slotName, NetworkTypes.IODevice.Arrangement.Unspecified);
            }

            tree.Slots.Add(slot);

            BuildIos(slot, ioCount, tree);
        }

        private static void BuildIos(Slot slot, int ioCount, DomainTree tree)
        {
            // I/O indexes are 1-based and match their names, e.g. ioCount 2 gives I/Os 1 and 2. An
            // ioCount of 0 gives no I/Os, and a negative count makes Enumerable.Range throw.
            var ios = Enumerable.Range(1, ioCount).Select(index => new Io(
                slot,
                (ushort) index,
                NetworkTypes.RoutingAssignerArgs.IoStyle.Input,
                index.ToString(CultureInfo.InvariantCulture),
                Signals.Audio,
                ComponentMinimumVersion)).ToArray();

            tree.Ios.AddRange(ios);

            foreach (var io in ios)
            {
                BuildComponent(io, tree);
            }
        }

        private static void BuildComponent(Io io, DomainTree tree)
        {
            // Every I/O gets exactly one component, with index 1 and name "1".
            tree.Components.Add(new Component(io, ComponentId, DefaultComponentHmiName, Signals.Audio, ComponentMinimumVersion));
        }

        private void AssignToDefaultGroup()
        {
            NetManager.Instance.Domains.AssignToGroup(Host.Address, DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
        }

        /// <summary>
        /// Gets the Dante device's 8.3.3 DeviceId as a single 12 hex digit string.
        /// </summary>
        public string Guid
        {
            get
            {
                return Host.DeviceId.Id;
            }
        }

        public Host Host
        {
            get
            {
                return host;
            }
        }

        public string Name
        {
            get
            {
                return Host.Name;
            }
        }

        /// <summary>
        /// Updates I/O Net Host to be bound to indicated the SDP.
        /// </summary>
        /// <param name="sdp">The SDP which is bound to this device.</param>
        /// <param name="nodeNetworkStatus">The Dante device's network status in Dante nomenclature -- online or offline</param>
        public void UpdateFromSdp(Sdp sdp, NodeNetworkStatus nodeNetworkStatus)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Updating from SDP {0}", sdp);

            // The SDP may carry a different device ID for the same host. The host is then re-keyed
            // in the host table rather than replaced.
            var guid = new DeviceID(sdp.Guid);

            if (!guid.Equals(Host.DeviceId))
            {
                NetManager.Instance.Hosts.UpdateDeviceId(Host, guid);
            }

            Host.Name = sdp.Session.Name;

            NetworkTypes.SampleRate? sampleRate = NetworkTypes.SampleRateHelper.ConvertToSampleRate(sdp.Session.StreamSampleRate);

            if (sampleRate != null)
            {
                // The rate is written only when it changes, to avoid a needless update. An
                // unsupported rate is skipped here without a warning.
                if (sampleRate != Host.AudioSampleRate)
                {
                    Host.AudioSampleRate = sampleRate.Value;
                }
            }
            // The Dante node status is converted to the I/O Net status on every update, so this
            // call can take the device online or offline.
            Host.NetStatus = MenuOptionsDriveConverter.ToNetworkStatus(nodeNetworkStatus);
        }

        #region Helper Class

        private class DomainTree
        {
            private readonly List<Slot> slots = new List<Slot>();

            private readonly List<Io> ios = new List<Io>();

            private readonly List<Component> components = new List<Component>();

            public DomainTree()
            {
            }

            public List<Slot> Slots
            {
                get
                {
                    return slots;
                }
            }

            public List<Io> Ios
            {
                get
                {
                    return ios;
                }
            }

            public List<Component> Components
            {
                get
                {
                    return components;
                }
            }
        }

        #endregion
    }
}
