/*
 * Base class that maps WMI network adapter objects to logical adapter roles. A subclass fills
 * DetectionActions with one action per NetAdapterId. DetectAdapter runs the action for one id
 * under a lock, and the action picks objects from the supplied list and passes them to AddAdapter,
 * which clones each object, reads its GUID, connection name, MAC and PnP ID and raises
 * AdapterDetected. Protected helpers filter the list by a PnP ID substring and order the matches
 * by PCI bus index, taken from Win32_DeviceBus, or by USB port number, taken from the registry, so
 * a subclass can choose an adapter by its position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    public abstract class AdapterDetection
    {
        /// <summary>
        /// Serializes DetectAdapter calls, so only one detection action runs at a time on an
        /// instance; AddAdapter takes no lock when it is called directly.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Defines the event signature.
        /// </summary>
        internal event EventHandler<NetAdapterHwDetectionDataEventArgs> AdapterDetected;

        /// <summary>
        /// Trace.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AdapterDetection", SourceLevels.Error);

        /// <summary>
        /// A dictionary of adapter types and the actions for detecting each based on the information from WMI.
        /// </summary>
        protected Dictionary<NetAdapterId, Action<List<ManagementObject>>> DetectionActions { get; set; }

        /// <summary>
        /// Returns the adapter IDs that are detectable.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<NetAdapterId> DetectableAdapterIds()
        {
            // Returns the dictionary's key collection itself, so it reflects the map the subclass
            // built in its constructor; it throws NullReferenceException if DetectionActions was
            // never set.
            return DetectionActions.Keys;
        }

        /// <summary>
        /// Runs the action to detect a particular connection ID type and creates an NIC object.
        /// </summary>
        /// <param name="idToDetect"></param>
        public void DetectAdapter(NetAdapterId idToDetect, List<ManagementObject> infoObs)
        {
            lock (m_lock)
            {
                // An id without an action is logged, not thrown, so callers can pass any id.
                if (DetectionActions.ContainsKey(idToDetect))
                {
                    // The action runs on the caller's thread with the lock held, so
                    // AdapterDetected handlers reached through AddAdapter also run inside the
                    // lock.
                    DetectionActions[idToDetect].Invoke(infoObs);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DetectAdapter called for invalid id {0}", idToDetect);
                }
            }
        }

        /// <summary>
        /// Adds the given adapter and management object to a list of detected adapters and informs the subscribing classes.
        /// </summary>
        /// <param name="newId"></param>
        /// <param name="adapterMob"></param>
        public void AddAdapter(NetAdapterId newId, ManagementObject adapterMob)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "AddAdapter called for {0}", newId);
            try
            {
                if (adapterMob != null)
                {
                    // Subscribers get this clone, not the object from the caller's list.
                    var cloneMob = adapterMob.Clone() as ManagementObject;

                    /////////////////////////////////////////////////////////////////////////////////////////////
                    // read the adapter details from the WMI object
                    /////////////////////////////////////////////////////////////////////////////////////////////
                    string guidStr = AdapterWmiUtils.GetGuidStr(cloneMob);
                    // Only the GUID is checked before the event is raised; name, MAC and PnP ID
                    // are passed on as read.
                    string name = AdapterWmiUtils.GetNetConnectionIDName(cloneMob);
                    string macAddr = AdapterWmiUtils.GetMacAddress(cloneMob);
                    string pnpId = AdapterWmiUtils.GetPnpDeviceId(cloneMob);

                    //////////////////////////////////////////////////////////////
                    // inform the subscribers
                    //////////////////////////////////////////////////////////////
                    if (!string.IsNullOrWhiteSpace(guidStr))
                    {
                        // Copying the delegate to a local variable keeps the null check and the
                        // call on the same delegate if a handler unsubscribes at the same moment.
                        var evh = AdapterDetected;
                        if (evh != null)
                        {
                            // An exception thrown by a handler is caught by the outer catch and
                            // logged under this adapter id.
                            evh(this, new NetAdapterHwDetectionDataEventArgs(newId, cloneMob, guidStr, name, macAddr, pnpId));
                        }
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Adapter {0} did not have valid GUID.", newId);
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Adapter ID {0} had null WMI info!", newId);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "AddAdapter trying to add {0} threw {1}", newId, e);
            }
        }

        /// <summary>
        /// Returns the list of ManagementObjects indexed by some physical PCI segment, using the Win32_DeviceBus WMI information.
        /// </summary>
        /// <param name="mobs"></param>
        /// <param name="pnpIdRoot"></param>
        /// <returns></returns>
        protected ManagementObject[] GetIndexedAdaptersWithPnpId(IEnumerable<ManagementObject> mobs, string pnpIdRoot)
        {
            // Ordering runs only on the objects whose PnP ID contains the root, so unrelated
            // adapters never take a position.
            List<ManagementObject> adapterMobs = GetMatchingDevicesForDeviceId(mobs, pnpIdRoot);
            return GetPciEnumeratedAdapterMobs(adapterMobs);
        }

        /// <summary>
        /// Returns the list of ManagementObjects indexed by USB port, using the LocationInformation registry entry.
        /// </summary>
        /// <param name="mobs"></param>
        /// <param name="pnpIdRoot"></param>
        /// <returns></returns>
        protected ManagementObject[] GetIndexedAdaptersWithUsbPnpId(IEnumerable<ManagementObject> mobs, string pnpIdRoot)
        {
            List<ManagementObject> adapterMobs = GetMatchingDevicesForDeviceId(mobs, pnpIdRoot);
            return GetUsbPortEnumeratedAdapterMobs(adapterMobs);
        }

        /// <summary>
        /// Keeps each object whose PNPDeviceID contains pnpIdRoot as a substring, in input order,
        /// and skips objects whose ID is null or blank.
        /// </summary>
        private List<ManagementObject> GetMatchingDevicesForDeviceId(IEnumerable<ManagementObject> mobs, string pnpIdRoot)
        {
            var adapterMobs = new List<ManagementObject>();
            foreach (var mob in mobs)
            {
                string pnpId = (string)mob.GetPropertyValue("PNPDeviceID");
                // The MAC address is read only for the trace message.
                string macAddress = AdapterWmiUtils.GetMacAddress(mob);

                if (!string.IsNullOrWhiteSpace(pnpId) && pnpId.Contains(pnpIdRoot))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Found adapter with PnP ID {0} => MAC {1}", pnpId, macAddress);
                    adapterMobs.Add(mob);
                }
            }
            return adapterMobs;
        }

        private ManagementObject[] GetPciEnumeratedAdapterMobs(List<ManagementObject> adapterMobs)
        {
            try
            {
                // A SortedDictionary keyed by bus index returns its values in ascending key order;
                // adapters on buses 5, 3 and 4 come back as the bus 3, bus 4, bus 5 adapters.
                var sortedMobs = new SortedDictionary<int, ManagementObject>();
                // The Win32_DeviceBus query runs once per call, and every adapter in the list is
                // looked up in its results.
                using (var query = new UtilsLib.WmiQuery(@"SELECT * FROM Win32_DeviceBus", s_trace))
                {
                    query.Run();
                    List<ManagementObject> busMobs = query.ResultsList;

                    foreach (var mob in adapterMobs)
                    {
                        int key = FindPciBusIdOfAdapterMob(mob, busMobs);
                        // An adapter with no bus index (-1) is dropped, and when two adapters
                        // share an index the first one is kept, so the result can be shorter than
                        // the input; subclasses rely on the exact length.
                        if ((key >= 0) && !sortedMobs.ContainsKey(key))
                        {
                            sortedMobs[key] = mob;
                            s_trace.TraceEvent(TraceEventType.Information, 0, "GetPciEnumeratedAdapterMobs added PCI ID {0} => {1}", key, mob.GetPropertyValue("MACAddress"));
                        }
                    }

                    return sortedMobs.Values.ToArray();
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetPciEnumeratedAdapterMobs exception {0}", e);
            }
            // Returned after an exception, so callers get an empty array, not null.
            return new ManagementObject[0];
        }

        private ManagementObject[] GetUsbPortEnumeratedAdapterMobs(List<ManagementObject> adapterMobs)
        {
            try
            {
                // Same ordering rule as the PCI path, with the USB port number as the key.
                var sortedMobs = new SortedDictionary<int, ManagementObject>();

                foreach (var mob in adapterMobs)
                {
                    string pnpDevId = (string)mob.GetPropertyValue("PNPDeviceID");
                    string locationInfo = GetLocationInformationRegistryKeyFromPnpId(pnpDevId);
                    int key = GetPortNumberFromLocationInfo(locationInfo);
                    if ((key >= 0) && !sortedMobs.ContainsKey(key))
                    {
                        sortedMobs[key] = mob;
                        s_trace.TraceEvent(TraceEventType.Information, 0, "GetUsbPortEnumeratedAdapterMobs added USB Port {0} => {1}", key, mob.GetPropertyValue("MACAddress"));
                    }
                }

                return sortedMobs.Values.ToArray();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetUsbPortEnumeratedAdapterMobs exception {0}", e);
            }
            return new ManagementObject[0];
        }

        private int FindPciBusIdOfAdapterMob(ManagementObject mob, List<ManagementObject> busMobs)
        {
            try
            {
                // Stays -1 when no bus entry names this adapter, and the caller drops it.
                int index = -1;

                // Backslashes are removed from both this ID and each Dependent reference, so the
                // substring test does not depend on how the reference string escapes them.
                string mobId = ((string)mob.GetPropertyValue("PNPDeviceID")).Replace(@"\", "");
                foreach (var busMob in busMobs)
                {
                    // There is no break, so if several bus entries match, the index from the last
                    // one wins.
                    if (((string)(busMob.GetPropertyValue("Dependent"))).Replace(@"\", "").Contains(mobId))
                    {
                        index = ReadPciBusIndexFromDeviceBusMob(busMob);
                    }
                }

                return index;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "FindPciBusIdOfAdapterMob Exception {0}", e);
                // Any failure, such as a null PNPDeviceID, gives -1, which drops the adapter.
                return -1;
            }
        }

        private string GetLocationInformationRegistryKeyFromPnpId(string usbId)
        {
            // The PnP device ID is used as a path under the Enum key; null is returned when the
            // key does not exist or LocationInformation cannot be read as a string.
            using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + usbId))
            {
                if (enumKey == null)
                {
                    return null;
                }
                try
                {
                    string regLocationInformation = (string)enumKey.GetValue("LocationInformation");
                    return regLocationInformation;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the port number from the LocationInformation registry key on a USB adapter.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private int GetPortNumberFromLocationInfo(string info)
        {
            try
            {
                // For "Port_#0002.Hub_#0001", split[0] is "Port_#0002", removing "Port_#" leaves
                // "0002", and the result is 2; text without a '.' gives -1, and null input throws,
                // is caught and gives -1.
                var split = info.Split('.');
                if (split.Length > 1)
                {
                    string removedUnderscore = split[0].Replace("Port_#", "");
                    int portNum = -1;
                    // A failed parse gives -1, so an unparsable value is not kept.
                    if (!int.TryParse(removedUnderscore, out portNum))
                    {
                        portNum = -1;
                    }
                    return portNum;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetPortNumberFromLocationInfo Exception {0}", e);
            }

            return -1;
        }

        /// <summary>
        /// Reads the PCI bus index out of a DeviceBus object.  These objects encode which PCI bus index with which
        /// the separate PNP devices are associated.
        /// </summary>
        /// <param name="busMob"></param>
        /// <returns>The PCI bus index or -1</returns>
        private static int ReadPciBusIndexFromDeviceBusMob(ManagementObject busMob)
        {
            int retVal = -1;
            string antecedent = busMob.GetPropertyValue(@"Antecedent") as string;

            if (!string.IsNullOrWhiteSpace(antecedent))
            {
                try
                {
                    // Quotes are removed so that the digits run to the end of the string; an
                    // antecedent ending in PCI_BUS_3 followed by a quote becomes "...PCI_BUS_3",
                    // and the text after the 8-character indicator parses to 3.
                    antecedent = antecedent.Replace("\"", "");
                    const string pciBusIndicator = @"PCI_BUS_";
                    int index = antecedent.IndexOf(pciBusIndicator);
                    // If the indicator is absent or the parse fails, retVal is -1.
                    if (index < 0 || !int.TryParse(antecedent.Substring(index + pciBusIndicator.Count()), out retVal))
                    {
                        retVal = -1;
                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "ReadPciBusIndexFromDeviceBusMob Exception {0}", e);
                }
            }

            return retVal;
        }
    }
}
