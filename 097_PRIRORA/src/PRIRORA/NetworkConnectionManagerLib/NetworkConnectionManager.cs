using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.NetworkConnectionManagerLib
{
    /// <summary>
    /// Finds the endpoint of a service of another component from what the NetworkDatabase knows.
    /// A machine can be chosen for a component type (the machine this program has connected to for
    /// it), or no machine at all; without a choice any machine that offers the service will do.
    /// A net.tcp endpoint is preferred to a net.pipe one. Changing the choice tells the clients of
    /// the component to reconnect, or, for no machine, to disconnect.
    /// </summary>
    public class NetworkConnectionManager
    {
        private static readonly Lazy<NetworkConnectionManager> s_lazy = new Lazy<NetworkConnectionManager>();
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkConnectionManager", SourceLevels.Warning);

        /// <summary>
        /// The machine chosen per component type; a null address means no machine.
        /// </summary>
        private readonly Dictionary<NetworkComponentType, string> m_machineForComponent = new Dictionary<NetworkComponentType, string>();

        /// <summary>
        /// Services of a component type that are found on any machine that offers them, whatever
        /// machine is chosen for the component.
        /// </summary>
        private readonly HashSet<Tuple<NetworkComponentType, string>> m_servicesOnAnyMachine = new HashSet<Tuple<NetworkComponentType, string>>();

        /// <summary>
        /// This surface's connectivity mode and connection index; the surface ID is known once both are.
        /// </summary>
        private ConnectivityMode? m_connectivityMode;
        private int? m_connectionIndex;

        /// <summary>
        /// The component whose choice of machine a component type follows (its endpoint master), and
        /// the component this surface's ID comes from.
        /// </summary>
        private readonly Dictionary<NetworkComponentType, NetworkComponentType> m_endpointMasters = new Dictionary<NetworkComponentType, NetworkComponentType>();
        private NetworkComponentType? m_surfaceIdMaster;

        public static NetworkConnectionManager Instance => s_lazy.Value;

        public event EventHandler SurfaceIdChanged;

        public event EventHandler<DisconnectFromComponentEventArgs> DisconnectFromComponent;

        public event EventHandler<ComponentEndpointChangedEventArgs> ComponentEndpointChanged;

        public void SetMachineIpAddressForComponentType(NetworkComponentType componentType, string ipAddress)
        {
            lock (m_machineForComponent)
            {
                if (m_machineForComponent.TryGetValue(componentType, out var current) && current == ipAddress)
                {
                    return;
                }

                m_machineForComponent[componentType] = ipAddress;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "{0} is now on machine {1}", componentType, ipAddress);
            ComponentEndpointChanged?.Invoke(this, new ComponentEndpointChangedEventArgs(componentType));
        }

        public void SetNoMachineMachineForComponentType(NetworkComponentType componentType)
        {
            lock (m_machineForComponent)
            {
                m_machineForComponent[componentType] = null;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "{0} is now on no machine", componentType);
            DisconnectFromComponent?.Invoke(this, new DisconnectFromComponentEventArgs(componentType));
        }

        public void SetServiceToIgnoreEndpointMasterOrMachine(NetworkComponentType componentType, string serviceType)
        {
            lock (m_servicesOnAnyMachine)
            {
                m_servicesOnAnyMachine.Add(Tuple.Create(componentType, serviceType));
            }
        }

        public void ClearMachineIpAddressForComponentType(NetworkComponentType componentType)
        {
            lock (m_machineForComponent)
            {
                if (!m_machineForComponent.Remove(componentType))
                {
                    return;
                }
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "{0} may now be on any machine", componentType);
            ComponentEndpointChanged?.Invoke(this, new ComponentEndpointChangedEventArgs(componentType));
        }

        public void SetEndpointMaster(NetworkComponentType componentType, NetworkComponentType endpointMaster)
        {
            lock (m_machineForComponent)
            {
                m_endpointMasters[componentType] = endpointMaster;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "The machine of {0} is chosen by {1}", componentType, endpointMaster);
        }

        public void SetSurfaceIdMaster(NetworkComponentType surfaceIdMaster)
        {
            lock (m_machineForComponent)
            {
                m_surfaceIdMaster = surfaceIdMaster;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "The surface ID comes from {0}", surfaceIdMaster);
        }

        public SurfaceId? GetSurfaceId()
        {
            lock (m_machineForComponent)
            {
                if (m_connectivityMode == null || m_connectionIndex == null)
                {
                    return null;
                }

                return new SurfaceId(m_connectivityMode.Value, m_connectionIndex.Value);
            }
        }

        public void SetConnectivityMode(ConnectivityMode connectivityMode)
        {
            SetSurfaceIdPart(() => m_connectivityMode = connectivityMode);
        }

        public void SetConnectionIndex(int connectionIndex)
        {
            SetSurfaceIdPart(() => m_connectionIndex = connectionIndex);
        }

        /// <summary>
        /// Starts choosing this program's connections. Unless it may switch consoles, the program
        /// stays with its own console: its connection index is its own network index.
        /// </summary>
        public void StartConnectionService(bool allowSwitchConsoles)
        {
            if (!allowSwitchConsoles)
            {
                SetConnectionIndex(NetworkGroupManager.Instance.GetNetworkIndex());
            }
        }

        public void ClearSurfaceId()
        {
            SetSurfaceIdPart(() =>
            {
                m_connectivityMode = null;
                m_connectionIndex = null;
            });
        }

        private void SetSurfaceIdPart(Action set)
        {
            SurfaceId? before;
            SurfaceId? after;
            lock (m_machineForComponent)
            {
                before = GetSurfaceId();
                set();
                after = GetSurfaceId();
            }

            if (!Nullable.Equals(before, after))
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "Surface ID is now {0}", after);
                SurfaceIdChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The endpoint of the service of the component on the given machine, or (without one) on
        /// the machine chosen for the component, or on any machine; null when none is known or no
        /// machine is chosen. A service set to ignore the machine is looked for on any machine.
        /// </summary>
        public Uri GetEndpointForComponentAndService(NetworkComponentType componentType, string serviceType, string machineIp)
        {
            bool anyMachine;
            lock (m_servicesOnAnyMachine)
            {
                anyMachine = m_servicesOnAnyMachine.Contains(Tuple.Create(componentType, serviceType));
            }

            if (machineIp == null && !anyMachine)
            {
                lock (m_machineForComponent)
                {
                    if (m_machineForComponent.TryGetValue(componentType, out machineIp) && machineIp == null)
                    {
                        return null;
                    }
                }
            }

            return FindEndpoint(componentType, serviceType, machineIp);
        }

        /// <summary>
        /// The endpoint of the service of the component on the given machine or the machine chosen
        /// for the component; null when no machine is given or chosen.
        /// </summary>
        public Uri GetAuthenticatedEndpointForComponentAndService(NetworkComponentType componentType, string serviceType, string machineIp)
        {
            if (machineIp == null)
            {
                lock (m_machineForComponent)
                {
                    m_machineForComponent.TryGetValue(componentType, out machineIp);
                }
            }

            if (machineIp == null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "No machine chosen for {0}, so no endpoint for {1}", componentType, serviceType);
                return null;
            }

            return FindEndpoint(componentType, serviceType, machineIp);
        }

        private static Uri FindEndpoint(NetworkComponentType componentType, string serviceType, string machineIp)
        {
            if (machineIp != null)
            {
                return NetworkDatabase.Instance.FindEndpoint(serviceType, Uri.UriSchemeNetTcp, componentType, machineIp)
                       ?? NetworkDatabase.Instance.FindEndpoint(serviceType, Uri.UriSchemeNetPipe, componentType, machineIp);
            }

            var services = NetworkDatabase.Instance.GetAllServicesOfTypeForComponent(serviceType, componentType.ToString()).ToList();
            return services.Select(service => service.GetUri(Uri.UriSchemeNetTcp)).FirstOrDefault(uri => uri != null)
                   ?? services.Select(service => service.GetUri(Uri.UriSchemeNetPipe)).FirstOrDefault(uri => uri != null);
        }
    }
}
