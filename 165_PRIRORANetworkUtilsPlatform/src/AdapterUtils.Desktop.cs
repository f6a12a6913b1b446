/*
 * Tracks which logical network adapters a component uses and which physical adapters are
 * available. For the live and broadcast option families, it also persists each chosen adapter
 * through a SavedAdapter memento. The constructor builds the assignment and save tables from the
 * AdapterDetection keys; StoreAvailableAdapter then fills the available lists, and
 * FindLatestSavedAdapter matches a persisted identifier against them and reassigns it. For the LAN
 * adapter, InitialiseFromHostProvider hands the adapter configuration to the HostNetworkInfo
 * singleton. The protected helpers let derived classes read MAC and IP details from WMI management
 * objects, DNS and the local network interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public abstract class AdapterUtils
    {
        private readonly SeverityTraceSource m_trace;
        private readonly string m_prefix;
        /// <summary>
        /// Holds one SavedAdapter per tracked id and is filled only when AdaptersSavedToFile is
        /// true; otherwise it stays empty, so saving and saved-adapter lookups do nothing.
        /// </summary>
        private readonly Dictionary<NetAdapterId, SavedAdapter> m_currentSavedAdapters;
        /// <summary>
        /// Every tracked id starts as false and becomes true once AssignCurrentAdapter accepts an
        /// identifier for it; nothing in this class resets it.
        /// </summary>
        private readonly Dictionary<NetAdapterId, bool> m_adaptersAssigned;
        private readonly bool m_saveAdapterSelectionOnDisk;
        /// <summary>
        /// These two lists are parallel: StoreAvailableAdapter appends to both, so index i in each
        /// refers to the same adapter.
        /// </summary>
        private readonly List<string> m_availableAdaptersUniqueIdentifier;
        private readonly List<string> m_availableAdaptersConnectionName;

        public Dictionary<NetAdapterId, bool> AdaptersAssigned { get { return m_adaptersAssigned; } }
        /// <summary>
        /// True only for the live or broadcast option families, and it gates all memento loading
        /// and saving.
        /// </summary>
        protected bool AdaptersSavedToFile { get; }
        public AdapterDetection AdapterDetectionInfo { get; }
        public List<string> AvailableAdaptersUniqueIdentifiers { get { return m_availableAdaptersUniqueIdentifier; } }
        
        public List<string> AvailableAdaptersConnectionName { get { return m_availableAdaptersConnectionName; } }

        protected AdapterUtils(string prefix, AdapterDetection detectionInfo, DetectionScope detectionScope, SeverityTraceSource trace = null, bool saveAdapterSelectionOnDisk = false)
        {
            m_prefix = prefix;
            m_trace = trace ?? new SeverityTraceSource(nameof(AdapterUtils), SourceLevels.Information);
            m_availableAdaptersUniqueIdentifier = new List<string>();
            m_availableAdaptersConnectionName = new List<string>();
            m_currentSavedAdapters = new Dictionary<NetAdapterId, SavedAdapter>();
            m_adaptersAssigned = new Dictionary<NetAdapterId, bool>();
            m_saveAdapterSelectionOnDisk = saveAdapterSelectionOnDisk;

            // This must be set before CreateAdapterAssignmentAndSaveStructure runs, because that
            // method reads it to decide whether to create and load saved adapters.
            AdaptersSavedToFile = Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily;
            
            AdapterDetectionInfo = detectionInfo;

            CreateAdapterAssignmentAndSaveStructure(detectionInfo, detectionScope);
        }

        /// <summary>
        /// A null or whitespace identifier is ignored with a warning and leaves the assignment flag
        /// unchanged.
        /// </summary>
        public void AssignCurrentAdapter(NetAdapterId netAdapterId, string adapterUniqueIdentifier)
        {
            if (string.IsNullOrWhiteSpace(adapterUniqueIdentifier))
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, "SaveCurrentAdapter: provided adapter identifier {0} is not valid.", adapterUniqueIdentifier);
                return;
            }
            // The indexer adds the id if it is not tracked yet, so assigning an unknown id still
            // marks it as assigned.
            m_adaptersAssigned[netAdapterId] = true;
            m_trace.TraceEvent(TraceEventType.Information, 0, $"AssignCurrentAdapter: new adapter {adapterUniqueIdentifier} assigned to {netAdapterId}.");

            if (AdaptersSavedToFile)
            {
                SaveCurrentAdapter(netAdapterId, adapterUniqueIdentifier);
            }
        }

        /// <summary>
        /// Ids without a SavedAdapter, such as those left out by a LAN-only detection scope, are
        /// logged and not saved.
        /// </summary>
        private void SaveCurrentAdapter(NetAdapterId netAdapterId, string adapterUniqueIdentifier)
        {
            if (!m_currentSavedAdapters.ContainsKey(netAdapterId))
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, $"SaveCurrentAdapter: adapter {netAdapterId} is not in the list of tracked adapters.");
                return;
            }

            m_currentSavedAdapters[netAdapterId].SaveAdapterMemento(new ConnectionInfoMemento { UniqueIdentifier = adapterUniqueIdentifier }, m_saveAdapterSelectionOnDisk);
            m_trace.TraceEvent(TraceEventType.Information, 0, $"SaveCurrentAdapter: new adapter {adapterUniqueIdentifier} saved.");
        }

        public void StoreAvailableAdapter(string uniqueId, string connectionName)
        {
            m_trace.TraceEvent(TraceEventType.Information, 0, $"StoreAvailableAdapters: adding adapter {connectionName} (Id: {uniqueId}).");
            // Duplicates are not filtered, so storing the same adapter twice adds it twice to both
            // lists.
            m_availableAdaptersUniqueIdentifier.Add(uniqueId);
            m_availableAdaptersConnectionName.Add(connectionName);
        }

        /// <summary>
        /// Returns null for any id without a SavedAdapter, which includes every id when saving to
        /// file is disabled.
        /// </summary>
        public SavedAdapter GetCurrentSavedAdapter(NetAdapterId adapterId)
        {
            if (!m_currentSavedAdapters.ContainsKey(adapterId))
            {
                return null;
            }

            return m_currentSavedAdapters[adapterId];
        }

        /// <summary>
        /// Returns the persisted identifier only if it is among the available identifiers, and
        /// assigns it as a side effect; in every other case it returns null.
        /// </summary>
        public string FindLatestSavedAdapter(NetAdapterId netAdapterId)
        {
            try
            {
                if (AdaptersSavedToFile == false) return null;
                // The indexer throws for an id that has no SavedAdapter, and the catch below turns
                // that into a null result.
                if (!m_currentSavedAdapters[netAdapterId].IsSavedMementoValid())
                {
                    m_trace.TraceEvent(TraceEventType.Information, 0, $"FindLatestSavedAdapter: no configuration found on disk for {netAdapterId.ToString()}.");
                    return null;
                }

                var latestSavedAdapter = m_currentSavedAdapters[netAdapterId].GetAdapterUniqueIdentifier();
                m_trace.TraceEvent(TraceEventType.Information, 0, $"FindLatestSavedAdapter: current saved adapter {netAdapterId.ToString()} id is {latestSavedAdapter}.");
                // StoreAvailableAdapter must have run first, since an empty available list makes
                // every lookup fail.
                foreach (var adapterName in m_availableAdaptersUniqueIdentifier)
                {
                    // For the LAN id, a match counts only if host initialisation succeeds; other
                    // ids short-circuit past that call.
                    if (string.Equals(adapterName, latestSavedAdapter))
                    {
                        // Required for the scenario of com express parallel boards if both PCs are rebooted with new network configurations
                        if ((netAdapterId != NetAdapterId.Lan) || InitialiseFromHostProvider())
                        {
                            // Reassigning saves the same identifier again, keeping the memento and
                            // the assignment flag in step.
                            AssignCurrentAdapter(netAdapterId, latestSavedAdapter);
                            return latestSavedAdapter;
                        }
                    }
                }

                m_trace.TraceEvent(TraceEventType.Warning, 0, "FindLatestSavedAdapter: unable to find valid between available ones");
                return null;
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "Problems retrieving latest saved adapter for {0}: {1}", netAdapterId, ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the given configuration first; without one, it falls back to the LAN entry of the
        /// NetworkAdapters singleton, but only when adapters are saved to file.
        /// </summary>
        public bool InitialiseFromHostProvider(AdapterConfig lanAdapterConfig = null, bool discoveryHasFinished = false)
        {
            AdapterConfig adapterConfiguration;
            if (lanAdapterConfig != null)
            {
                adapterConfiguration = lanAdapterConfig;
            }
            else
            {
                if (!AdaptersSavedToFile)
                {
                    m_trace.TraceEvent(TraceEventType.Error, 0, "DetectAdapters.InitialiseFromHostProvider impossible to initialise. Adapter configuration not provided");
                    return false;
                }

                adapterConfiguration = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.Lan);
            }
                

            if (adapterConfiguration == null)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "DetectAdapters.InitialiseFromHostProvider LAN adapter configuration is null!");
                return false;
            }

            // Once discovery has finished, the availability flag is no longer checked, so an
            // unavailable adapter is still accepted.
            if (!discoveryHasFinished && !adapterConfiguration.AvailableForUse)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "DetectAdapters.InitialiseFromHostProvider LAN adapter not available!");
                return false;
            }

            // This runs before the handoff, so HostNetworkInfo receives the configuration after
            // the loopback default has been applied.
            adapterConfiguration.DefaultToIpLoopbackAddress();

            Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(adapterConfiguration);

            m_trace.TraceEvent(TraceEventType.Information, 0, "DetectAdapters.InitialiseFromHostProvider invoked with valid adapter");

            return true;
        }

        /// <summary>
        /// Takes a list of ManagementObject as input. Upon success, returns the MAC address for the IP-enabled
        /// adapter that has the lowest IPv4 routing metric.
        /// </summary>
        /// <param name="configObs">List of adapter configurations.</param>
        /// <returns>MAC address of the adapter with the lowest routing metric, or null if such an adapter doesn't exist.</returns>
        protected string GetLowestRoutingMetricAdapterMac(List<ManagementObject> configObs)
        {
            string adapterWithTopMetricMac = null;
            // Starting at uint.MaxValue means an adapter reporting exactly that metric can never
            // be chosen.
            var topRoutingMetric = uint.MaxValue;

            foreach (var wmiSearcherObj in configObs)
            {
                if (AdapterWmiUtils.GetIPEnabled(wmiSearcherObj))
                {
                    var routingMetric = AdapterWmiUtils.GetIPConnectionMetric(wmiSearcherObj);
                    var macAddress = AdapterWmiUtils.GetMacAddress(wmiSearcherObj);
                    // Strict less-than keeps the first adapter on a tie, so with metrics 25, 10,
                    // 10 the second adapter wins. An adapter with a lower metric but no MAC is
                    // skipped and does not lower the threshold.
                    if (routingMetric < topRoutingMetric)
                    {
                        if (!string.IsNullOrWhiteSpace(macAddress))
                        {
                            m_trace.TraceEvent(TraceEventType.Information, 0, $"GetLowestRoutingMetricAdapterMac found metric {routingMetric} for {macAddress}");
                            topRoutingMetric = routingMetric;
                            adapterWithTopMetricMac = macAddress;
                        }
                    }
                }
            }
            return adapterWithTopMetricMac;
        }

        protected void GetNonEmbeddedLanAddresses(out string macAddr, out string ipAddr)
        {
            // These defaults are what the caller receives if the lookup throws.
            ipAddr = IPAddress.Loopback.ToString();
            macAddr = "00bad0add000";

            try
            {
                // Only the first IPv4 address in the host's DNS entry is considered; if there is
                // none, loopback is tried instead.
                var ipAddress = (GetIpV4AddressesForHost().FirstOrDefault() ?? IPAddress.Loopback);
                var physicalAddress = GetPhysicalAddressForIpV4Address(ipAddress);

                // When no interface holds that address, the MAC comes from the first hardware
                // adapter, but ipAddr keeps its loopback default.
                if (physicalAddress == null)
                {
                    m_trace.TraceEvent(TraceEventType.Information, 0, "GetNonEmbeddedLanAddresses did not find a MAC for IP address {0}", ipAddress);
                    macAddr = LocalHost.GetFirstHardwareMacAddress();
                }
                else
                {
                    ipAddr = ipAddress.ToString();
                    macAddr = physicalAddress.ToString();
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "GetNonEmbeddedLanAddresses exception {0}", ex);
            }
        }

        /// <summary>
        /// Uses plain string equality, so the MAC must match exactly in format and case; the first
        /// match is returned, or null if none matches.
        /// </summary>
        protected ManagementObject GetAdapterObjectWithMacAddress(string macAddress, IEnumerable<ManagementObject> mobs)
        {
            ManagementObject retval = null;
            foreach (var adapterObj in mobs)
            {
                var mac = AdapterWmiUtils.GetMacAddress(adapterObj);

                if (!string.IsNullOrWhiteSpace(mac) && mac.Equals(macAddress))
                {
                    retval = adapterObj;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// The filtered list is built before returning, and a failed host lookup throws from
        /// Dns.GetHostEntry.
        /// </summary>
        protected IEnumerable<IPAddress> GetIpV4AddressesForHost()
        {
            return (Dns.GetHostEntry(ProcessUtil.MachineName).AddressList.Where
                (addr => addr.AddressFamily == AddressFamily.InterNetwork).ToList());
        }

        /// <summary>
        /// Returns the physical address of the first non-loopback interface that has ipAddress as a
        /// unicast address, or null if none does.
        /// </summary>
        protected PhysicalAddress GetPhysicalAddressForIpV4Address(IPAddress ipAddress)
        {
            foreach (var n in LocalHost.GetAllNonLoopbackInterfaces().ToList())
            {
                if (n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ipAddress)))
                {
                    return n.GetPhysicalAddress();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the same object it received, changed only when its IPv4 address fails the
        /// legality check; a null input gives a null result.
        /// </summary>
        internal AdapterConfig SetLanAdapterIpAddressToLoopbackIfInvalid(AdapterConfig adapterCfg)
        {
            if (adapterCfg == null)
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, "SetLanAdapterIpAddressToLoopbackIfInvalid: Adapter configuration is null for Lan adapter");
                return null;
            }

            if (IpAddressUtils.IsLegalAdapterIpv4Address(adapterCfg.IpAddress))
            {
                return adapterCfg;
            }

            m_trace.TraceEvent(TraceEventType.Warning, 0, "Lan adapter {0} has invalid IPv4 {1}: updating the current address to {2}. No WMI call has been invoked.", 
                                adapterCfg.ConnectionName, adapterCfg.IpAddress, IPAddress.Loopback);
            adapterCfg.SetIpAddressToLoopback();

            return adapterCfg;
        }

        /// <summary>
        /// Builds both per-id tables. Without detection info only the LAN adapter is tracked, saved
        /// under the prefix plus Adapter. Otherwise each DetectionActions key is tracked under
        /// prefix_KeyAdapter; for example, prefix Cam and key Lan give Cam_LanAdapter.
        /// </summary>
        private void CreateAdapterAssignmentAndSaveStructure(AdapterDetection detectionInfo, DetectionScope detectionScope)
        {
            if (detectionInfo == null)
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, "AdaptersUtils.CreateSaveAdapterStructure: No AdapterDetection info provided.");
                m_adaptersAssigned.Add(NetAdapterId.Lan, false);

                if (AdaptersSavedToFile)
                {
                    var computerAdapterSettings = new SavedAdapter(m_trace, $@"{m_prefix}Adapter");
                    computerAdapterSettings.LoadConnectionMemento();
                    m_currentSavedAdapters.Add(NetAdapterId.Lan, computerAdapterSettings);
                }

                return;
            }

            // Any scope other than All keeps only the Lan entry, so if DetectionActions has no Lan
            // key, nothing is tracked.
            var adapterDetection = detectionScope == DetectionScope.All ? detectionInfo.DetectionActions : 
                                                                          detectionInfo.DetectionActions.Where(x => x.Key == NetAdapterId.Lan);
            adapterDetection.ForEach(action =>
            {
                var idIdentifier = m_prefix + "_" + action.Key + "Adapter";
                m_trace.TraceEvent(TraceEventType.Verbose, 0, "AdaptersUtils.CreateAdapterAssignmentAndSaveStructure: new adapter to assign {0}", idIdentifier);
                // Add throws on a duplicate key, but keys taken from one dictionary are unique.
                m_adaptersAssigned.Add(action.Key, false);

                if (AdaptersSavedToFile)
                {
                    m_trace.TraceEvent(TraceEventType.Information, 0, "AdaptersUtils.CreateAdapterAssignmentAndSaveStructure: adapter {0} saved to file", idIdentifier);
                    var savedAdapter = new SavedAdapter(m_trace, idIdentifier);
                    savedAdapter.LoadConnectionMemento();
                    m_currentSavedAdapters.Add(action.Key, savedAdapter);
                }
            });
        }
    }
}
