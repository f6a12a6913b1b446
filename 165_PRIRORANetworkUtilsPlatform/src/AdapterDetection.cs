/*
 * Finds which network adapters belong to a given PnP device family and works out the PCI bus each
 * one sits on. It combines adapter configurations from the NetworkAdapters singleton with the
 * Win32_DeviceBus associations from WMI. GetMatchingDevicesForDeviceId filters adapter ids by a
 * PnP ID fragment through GetMatchingPnpDeviceForDeviceId, and GetIndexedAdaptersByPnpIdRoot then
 * orders the matching adapters by bus number. FindPciBusNumberOfAdapterMob picks the
 * Win32_DeviceBus object whose Dependent reference contains the adapter's PnP ID, and
 * ReadPciBusNumberFromDeviceBusMob parses the bus number from that object's Antecedent. Failures
 * come back as -1 or an empty result and are traced rather than thrown.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;
using System.Management;

using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils.Platform
{
    public abstract class AdapterDetection
    {
        /// <summary>
        /// Static, so every derived detection class writes to this one trace source.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(AdapterDetection), SourceLevels.Information);

        /// <summary>
        /// Keyed by logical adapter; AdapterUtils reads only the keys, to decide which adapters to
        /// track and save.
        /// </summary>
        public Dictionary<NetAdapterId, Func<List<string>, string>> DetectionActions { get; set; }

        /// <summary>
        /// The base version logs a warning and returns 0 for every input, so derived classes that
        /// need a PCB order must override it.
        /// </summary>
        public virtual int IdentifyAdapterPcbOrder(string hardwareName, string pnpDeviceId)
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "IdentifyAdapterPcbOrder not defined for AdapterDetection");
            return 0;
        }

        protected string[] GetIndexedAdaptersByPnpIdRoot(List<string> adapterIds, string pnpIdRoot)
        {
            // Filtering first means WMI is queried only when at least one adapter matches the PnP
            // root.
            var devIds = GetMatchingDevicesForDeviceId(adapterIds, pnpIdRoot);

            if (!devIds.Any())
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "GetIndexedAdaptersByPnpIdRoot: no adapters available");
                return new string[] { };
            }

            try
            {
                // Keying by bus number makes the returned array come out in ascending bus order;
                // for example, devices found on buses 5 and 3 come back as the bus 3 device
                // followed by the bus 5 device.
                var pciToAdapter = new SortedDictionary<int, string>();
                // One Win32_DeviceBus query serves the whole loop, and its results are reused for
                // every adapter instead of querying once per device.
                using (var deviceBusQuery = new UtilsLib.WmiQuery(@"SELECT * FROM Win32_DeviceBus", s_trace))
                {
                    deviceBusQuery.Run();

                    var deviceBusMobs = deviceBusQuery.ResultsList;

                    foreach (var deviceId in devIds)
                    {
                        // The configuration is fetched again because its PnP ID is what links the
                        // adapter to a bus object.
                        var configuration = UtilsLib.Singleton<NetworkAdapters>.Instance.GetAdapterConfig(deviceId);
                        if (configuration == null)
                        {
                            s_trace.TraceEvent(TraceEventType.Warning, 0, "GetIndexedAdaptersByPnpIdRoot: adapter configuration is null for {0}", deviceId);
                            continue;
                        }

                        var pnpDeviceId = configuration.PnpDeviceId;
                        var mac = configuration.MacAddress;

                        var pciBusNumber = FindPciBusNumberOfAdapterMob(pnpDeviceId, deviceBusMobs);
                        // A result of -1 means no bus was found, so that adapter is left out of
                        // the returned array.
                        if (pciBusNumber >= 0)
                        {
                            // If two adapters report the same bus, the first one seen keeps the
                            // slot and the later one is dropped.
                            if (!pciToAdapter.ContainsKey(pciBusNumber))
                            {
                                pciToAdapter[pciBusNumber] = deviceId;
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetIndexedAdaptersByPnpIdRoot added PCI ID {0} => {1}", pciBusNumber, mac);
                            }
                        }
                    }

                    return pciToAdapter.Values.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in the WMI query, yields an empty array rather than a
                // partial list.
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetIndexedAdaptersByPnpIdRoot exception {0}", ex);
                return new string[] { };
            }
        }

        protected List<string> GetMatchingDevicesForDeviceId(List<string> adaptersId, string pnpIdRoot)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetMatchingDevicesForDeviceId invoked for pnpIdRoot " + pnpIdRoot);
            var matchingAdapters = new List<string>();

            foreach (var adapterId in adaptersId)
            {
                var pnp = GetMatchingPnpDeviceForDeviceId(adapterId, pnpIdRoot);

                // An empty string means either the configuration was missing or its PnP ID did not
                // contain the root.
                if (string.IsNullOrWhiteSpace(pnp))
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetMatchingDevicesForDeviceId devId is empty");
                    continue;
                }
                if (pnp.Contains(pnpIdRoot)) 
                { 
                    matchingAdapters.Add(adapterId);
                }
               
            }

            return matchingAdapters;
        }

        /// <summary>
        /// Returns the adapter's full PnP device ID when it contains pnpIdRoot as a substring, and
        /// otherwise an empty string, which callers treat as no match.
        /// </summary>
        protected string GetMatchingPnpDeviceForDeviceId(string adapterId, string pnpIdRoot)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetMatchingPnpDeviceForDeviceId: Looking for root " + pnpIdRoot);

            var config = UtilsLib.Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);

            if (config == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "GetMatchingPnpDeviceForDeviceId: Adapter configuration for \"" + adapterId + "\" is  null");
                return string.Empty;
            }

            var pnpdevid = config.PnpDeviceId;
            var macAddress = config.MacAddress;
            var connectionName = config.ConnectionName;
            if (pnpdevid.Contains(pnpIdRoot))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"GetMatchingPnpDeviceForDeviceId: Found Device \"{connectionName}\" with PnP ID {pnpdevid} {(string.IsNullOrWhiteSpace(macAddress) ? "" : macAddress)}");
                return pnpdevid;
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Each call runs a fresh Win32_DeviceBus query, so callers that check many adapters pay
        /// for one WMI query per adapter.
        /// </summary>
        protected int GetPciBusNumberForAdapterMob(string pnpId, string adapterDescription)
        {
            using (var deviceBusQuery = new UtilsLib.WmiQuery(@"SELECT * FROM Win32_DeviceBus", s_trace))
            {
                deviceBusQuery.Run();
                var pciBusNumber = FindPciBusNumberOfAdapterMob(pnpId, deviceBusQuery.ResultsList);
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"GetPciBusNumberForAdapterMob: got bus number {pciBusNumber} for {adapterDescription}");
                return pciBusNumber;
            }
        }

        /// <summary>
        /// Returns -1 when no bus object matches or when an exception interrupts the search.
        /// </summary>
        private int FindPciBusNumberOfAdapterMob(string pnpId, List<ManagementObject> busMobs)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "FindPciBusNumberOfAdapterMob: pnpId {0}, busMobs count {1}", pnpId, busMobs.Count);

            var pciBusId = -1;

            try
            {
                // The PNP ID as sent by Win32_DeviceBus sometimes differs from the PNP ID used by Win32_NetworkAdapter.
                // Therefore, only the prefix has been compared
                pnpId = pnpId.Replace("\\", "");
                foreach (var busMob in busMobs)
                {
                    var depdev = (string)busMob.GetPropertyValue("Dependent");
                    depdev = depdev.Replace("\\", "");

                    // The loop does not stop at a match, so if several bus objects contain the PnP
                    // ID, the last one read decides the result.
                    if (depdev.Contains(pnpId))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "FindPciBusNumberOfAdapterMob: dec {0} contains pnpId {1}", depdev, pnpId);
                        pciBusId = ReadPciBusNumberFromDeviceBusMob(busMob);
                    }
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "FindPciBusNumberOfAdapterMob Exception {0}", ex);
            }
            
            if (pciBusId == -1)
            {
                s_trace.TraceEvent(TraceEventType.Error, "FindPciBusNumberOfAdapterMob returning invalid value (-1)");
            }
            return pciBusId;
        }

        /// <summary>
        /// Parses the digits after PCI_BUS_ in the Antecedent reference; an Antecedent ending in
        /// PCI_BUS_3" becomes ...PCI_BUS_3 once the quotes are stripped, and yields 3.
        /// </summary>
        protected static int ReadPciBusNumberFromDeviceBusMob(ManagementObject busMob)
        {
            var resultBusNumber = -1;
            var antecedent = busMob.GetPropertyValue("Antecedent") as string;

            if (!string.IsNullOrWhiteSpace(antecedent))
            {
                try
                {
                    antecedent = antecedent.Replace("\"", "");
                    var busNumberStartIndex = antecedent.IndexOf("PCI_BUS_");
                    // If the parse fails or "PCI_BUS_" is missing, the result is -1.
                    if (busNumberStartIndex < 0 || !int.TryParse(antecedent.Substring(busNumberStartIndex + "PCI_BUS_".Count()), out resultBusNumber))
                    {
                        // int.TryParse sets its out value to 0 on failure, so it is reset here to
                        // keep -1 as the only failure value.
                        resultBusNumber = -1;
                    }
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"ReadPciBusNumberFromDeviceBusMob: return {resultBusNumber}");
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "ReadPciBusNumberFromDeviceBusMob Exception {0}", ex);
                }
            }
            return resultBusNumber;
        }
    }
}
