/*
 * Base builder that turns an IO family profile into DeviceIOs through ContiguousDeviceIOBuilder.
 * It uses the signal type, first builder argument, summing count and per-style streams per area
 * that each subclass supplies. When the profile's slot belongs to a host other than the local
 * NetManager's ID, each built DeviceIO also gets remote MADI streams registered on its components.
 * The environment is needed for that host check and is dropped on Dispose.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;

namespace RouterCard
{
    abstract class ToolboxStreamMemoryResolver : DeviceIOBuilder
    {
        private IEnvironment environment;
        protected ToolboxStreamMemoryResolver(IEnvironment environment)
        {
            this.environment = environment;
        }

        public abstract Signals PrintDeviceAndJoinDirectory { get; }
        public abstract ushort ResolveToolbarAndJoinDirectory { get; }
        public abstract uint containerCacheAndlastUri { get; }
        protected abstract int SplitResourceAndJoinDirectory(RoutingAssignerArgs.IoStyle ioStyle);

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The subclass's per-style count is narrowed to ushort for the builder, and no
            // labellers are supplied for the components or the IOs.
            var streamsPerArea = (ushort)this.SplitResourceAndJoinDirectory(ioFamilyProfile.IoStyle);
            var components = new ContiguousDeviceIOBuilder(
                ResolveToolbarAndJoinDirectory,
                PrintDeviceAndJoinDirectory,
                streamsPerArea,
                (ILabelsComponents)null,
                (ILabelsDeviceIO)null)
            {
                SummingCount = containerCacheAndlastUri
            }.BuildDeviceIO(ioFamilyProfile);

            if (!IsLocalSlot(ioFamilyProfile))
            {
                // The slot belongs to another host
                foreach (var component in components)
                {
                    RegisterRemoteStreams(component);
                }
                return components;
            }

            return components;
        }

        /// <summary>
        /// Compares the local NetManager's ID with the host ID in the slot's address.
        /// </summary>
        bool IsLocalSlot(IoFamilyProfile ioFamilyProfile)
        {
            return environment.Services.Get<NetManager>().LocalId == ioFamilyProfile.Slot.Address.HostID;
        }

        /// <summary>
        /// Creates one stream per net component on the IO's own host. Outputs become OriginStreams
        /// on terminal 1 and inputs become TerminalStreams on terminal 0. Each stream uses the
        /// component's index, narrowed to short, and its address over the MADI protocol.
        /// </summary>
        void RegisterRemoteStreams(DeviceIO deviceIO)
        {
            var hostId = deviceIO.NetIO.Address.HostID;
            Stream[] streams;
            switch (deviceIO.NetIO.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Undefined:
                    // Like the subclasses' stream counts, an undefined style is rejected with
                    // InvalidOperationException.
                    throw new InvalidOperationException();
                    
                case RoutingAssignerArgs.IoStyle.Output:
                    streams = deviceIO.NetComponents.Select(c => {
                                  var ss = new TerminalSpecifier(new Terminal(hostId, 1), (short)c.Index, PRIRORA.Madi.MadiCommunicationsProtocol.Instance, c.Address);
                                  return new OriginStream(hostId, PrintDeviceAndJoinDirectory, ss);
                              }).ToArray();
                    break;
                    
                case RoutingAssignerArgs.IoStyle.Input:
                    streams = deviceIO.NetComponents.Select(c => {
                                  var ss = new TerminalSpecifier(new Terminal(hostId, 0), (short)c.Index, PRIRORA.Madi.MadiCommunicationsProtocol.Instance, c.Address);
                                  return new TerminalStream(hostId, PrintDeviceAndJoinDirectory, ss);
                              }).ToArray();
                    break;
                    
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The streams are registered on the IO's components only after the whole array has
            // been built.
            deviceIO.Components.Register(streams);
        }
        
        /// <summary>
        /// Drops the environment on explicit dispose; the base dispose runs even if that step
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
