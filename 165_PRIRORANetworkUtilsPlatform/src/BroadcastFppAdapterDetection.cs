using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Broadcast ICE-10 Adapter Detection class.
    /// </summary>
    public class BroadcastFppAdapterDetection : BroadcastAdapterDetection
    {
        /// <summary>
        /// Used to detect DANTE primary and DANTE secondary adapters.
        /// </summary>
        private const string StarTechSPEX42PnpId = "VEN_10EC&DEV_8168&SUBSYS_012310EC&REV_06";

        /// <summary>
        /// Used to detect DANTE primary and DANTE secondary in StarTech SPEX4S x4 pcie cards.
        /// </summary>
        private const string StarTechSPEX43PnpId = "VEN_10EC&DEV_8168&SUBSYS_012310EC&REV_0C";

        /// <summary>
        /// Initialises a new instance of the BroadcastFppAdapterDetection class.
        /// </summary>
        public BroadcastFppAdapterDetection()
        {
            // Each role maps to one delegate, and every delegate funnels into DetectionAction with
            // its own id. A role added here also needs a case in DetectionAction's switch, or it
            // throws ArgumentOutOfRangeException.
            DetectionActions = new Dictionary<NetAdapterId, Func<List<string>, string>>
            {
                { NetAdapterId.OcpPrimary, DetectOcpPrimary },
                { NetAdapterId.OcpSecondary, DetectOcpSecondary },
                { NetAdapterId.DantePrimary, DetectDantePrimary },
                { NetAdapterId.DanteSecondary, DetectDanteSecondary },
                { NetAdapterId.Lan, DetectLan },
                { NetAdapterId.StudioIntegration, DetectStudioIntegration }
            };
        }

        /// <summary>
        /// Mapping between Adapter ID and StarTech card PCI dev index.
        /// </summary>
        private static readonly Dictionary<NetAdapterId, int> s_starTechIdToPciDevIndexDictionary = new Dictionary<NetAdapterId, int>
        {
            { NetAdapterId.DantePrimary, 1 },
            { NetAdapterId.DanteSecondary, 2 },
            { NetAdapterId.Lan, 0 },
            { NetAdapterId.StudioIntegration, 3 }
        };
        
        /// <summary>
        /// Mapping between Adapter Dev Id and StarTech card. Dev Id is based on PCIe slots as there is no ordinal guarantee
        /// </summary>
        private static readonly Dictionary<NetAdapterId, int> s_starTechIdToPciNumberDictionary = new Dictionary<NetAdapterId, int>
        {
            { NetAdapterId.DantePrimary, 7 },
            { NetAdapterId.DanteSecondary, 8 },
            { NetAdapterId.Lan, 6 },
            { NetAdapterId.StudioIntegration, 9 }
        };

        /// <summary>
        /// Mapping between Adapter Id and hardware name for I.e. i210 and I217 adapters. To be used for the centralized AdapterDetection class.
        /// </summary>
        private static readonly Dictionary<NetAdapterId, string> s_dfiIdToWmiDevDescriptionDictionary = new Dictionary<NetAdapterId, string>
        {
            { NetAdapterId.OcpPrimary, "Intel(R) Ethernet Connection I217-LM" },
            { NetAdapterId.OcpSecondary, "Intel(R) I210 Gigabit Network Connection" }
        };

        /// <summary>
        /// This table turns a role into the 1-based order returned by IdentifyAdapterPcbOrder. It
        /// must hold every role that the bus, name and StarTech tables can return, because the
        /// indexer throws KeyNotFoundException on a missing key.
        /// </summary>
        private static readonly Dictionary<NetAdapterId, int> s_netAdapterIdWiringDefaultOrder = new Dictionary<NetAdapterId, int>
        {
            { NetAdapterId.OcpPrimary, 1 },
            { NetAdapterId.OcpSecondary, 2 },
            { NetAdapterId.DantePrimary, 3 },
            { NetAdapterId.DanteSecondary, 4 },
            { NetAdapterId.Lan, 5 },
            { NetAdapterId.StudioIntegration, 6 }
        };

        /// <summary>
        /// Mapping between ComExpress PciBus number for the gpu adapter case ad MgmtId and NetAdapters(ethernet wiring)
        /// </summary>
        public override Dictionary<NetAdapterId, int> ComExpressIdToPciBusNumDictionaryWithGpu
        {
            get
            {
                // A new dictionary is built on each get, so callers can change the result without
                // affecting later reads. For bus lookup to be unambiguous, every bus number must
                // stay unique across roles.
                return new Dictionary<NetAdapterId, int>
                {
                    { NetAdapterId.OcpPrimary, 3 },
                    { NetAdapterId.OcpSecondary, 4 },
                    { NetAdapterId.DantePrimary, 5 },
                    { NetAdapterId.DanteSecondary, 6 },
                    { NetAdapterId.Lan, 2 },
                    { NetAdapterId.StudioIntegration, 0 }
                };
            }
        }

        /// <summary>
        /// Mapping between ComExpress PciBus number for the no gpu adapter case ad MgmtId and NetAdapters
        /// </summary>
        public override Dictionary<NetAdapterId, int> ComExpressIdToPciBusNumDictionaryNoGpu
        {
            get
            {
                // This is the no-GPU layout. Each role except StudioIntegration sits one bus lower
                // than in the GPU layout, for example DantePrimary moves from bus 5 to bus 4. Bus
                // values must stay unique.
                return new Dictionary<NetAdapterId, int>
                {
                    { NetAdapterId.OcpPrimary, 2 },
                    { NetAdapterId.OcpSecondary, 3 },
                    { NetAdapterId.DantePrimary, 4 },
                    { NetAdapterId.DanteSecondary, 5 },
                    { NetAdapterId.Lan, 1 },
                    { NetAdapterId.StudioIntegration, 0 }
                };
            }
        }

        /// <summary>
        /// Mapping between ComExpress adapter pnp device id and adapters
        /// </summary>
        public override Dictionary<NetAdapterId, string> ComExpressIdToPnpDeviceIdDictionary
        {
            get
            {
                // Five roles share the I210 id and only StudioIntegration uses the I219-LM id.
                // Because of that, the PnP id alone cannot tell the I210 roles apart, and bus
                // numbers decide between them.
                return new Dictionary<NetAdapterId, string>
                {
                    {NetAdapterId.OcpPrimary, ComExpressIntelI210PnpId},
                    {NetAdapterId.OcpSecondary, ComExpressIntelI210PnpId},
                    {NetAdapterId.DantePrimary, ComExpressIntelI210PnpId},
                    {NetAdapterId.DanteSecondary, ComExpressIntelI210PnpId},
                    {NetAdapterId.Lan, ComExpressIntelI210PnpId},
                    {NetAdapterId.StudioIntegration, ComExpressIntelI219LmPnpId}
                };
            }
        }

        /// <summary>
        /// Detects the Lan Adapter
        /// </summary>
        /// <param name="availableAdaptersUniqueIdentifiers"></param>
        /// <returns></returns>
        private string DetectLan(List<string> availableAdaptersUniqueIdentifiers)
        {
            // Each Detect* method only binds its role to DetectionAction, so all detection rules
            // live in one place.
            return DetectionAction(availableAdaptersUniqueIdentifiers, NetAdapterId.Lan);
        }

        /// <summary>
        /// Detects the Broadcast FPP OCP Primary Adapter.
        /// </summary>
        /// <returns>System.String.</returns>
        private string DetectOcpPrimary(List<string> availableAdaptersUniqueIdentifiers)
        {
            return DetectionAction(availableAdaptersUniqueIdentifiers, NetAdapterId.OcpPrimary);
        }

        /// <summary>
        /// Detects the Broadcast FPP OCP Secondary Adapter.
        /// </summary>
        /// <returns>System.String.</returns>
        private string DetectOcpSecondary(List<string> availableAdaptersUniqueIdentifiers)
        {
            return DetectionAction(availableAdaptersUniqueIdentifiers, NetAdapterId.OcpSecondary);
        }

        /// <summary>
        /// Detects the Dante primary adapter.
        /// </summary> 
        /// <returns>System.String.</returns>
        private string DetectDantePrimary(List<string> availableAdaptersUniqueIdentifiers)
        {
            return DetectionAction(availableAdaptersUniqueIdentifiers, NetAdapterId.DantePrimary);
        }

        /// <summary>
        /// Detects the Dante secondary adapter.
        /// </summary>
        /// <returns>System.String.</returns>
        private string DetectDanteSecondary(List<string> availableAdaptersUniqueIdentifiers)
        {
            return DetectionAction(availableAdaptersUniqueIdentifiers, NetAdapterId.DanteSecondary);
        }

        /// <summary>
        /// Detects the Studio integration network adapter.
        /// </summary>
        /// <param name="availableAdaptersUniqueIdentifiers"></param>
        /// <returns></returns>
        private string DetectStudioIntegration(List<string> availableAdaptersUniqueIdentifiers)
        {
            return DetectionAction(availableAdaptersUniqueIdentifiers, NetAdapterId.StudioIntegration);
        }

        /// <summary>
        /// Identifies the adapter's ordinal number as defined by the FPP-15 board layout based on the PCI Bus Number.
        /// </summary>
        /// <param name="hardwareName">The adapter's hardware name.</param>
        /// <param name="pnpIdString">The adapter's PNP ID string.</param>
        /// <returns>The adapter's PCB order, or 0 if invalid.</returns>
        public override int IdentifyAdapterPcbOrder(string hardwareName, string pnpIdString)
        {
            // Strip the proceeding PCI\ if present.
            pnpIdString = pnpIdString.Replace("PCI\\", string.Empty);

            // Checking for a specific nics

            if (pnpIdString.StartsWith(ComExpressIntelI210PnpId) || pnpIdString.StartsWith(ComExpressIntelI219LmPnpId))
            {
                // Adapter is contained on the Com Express module
                int pciBusNumber = GetPciBusNumberForAdapterMob(pnpIdString, string.Empty);

                // gets the pci bus numbers from dictionary for GpuMgmgt to Netadapter mapping
                IEnumerable<KeyValuePair<NetAdapterId, int>> kvp =
                    GetComExpressIdToPciBusNumDictionary().Where(item => item.Value == pciBusNumber);

                // A bus that matches no role, or more than one, is logged and the method falls
                // through to return 0. It does not try the hardware-name or StarTech checks.
                if (kvp.Count() != 1)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "IdentifyAdapterPcbOrder: GetComExpressIdToPciBusNumDictionary" +
                        $"returned an invalid number of item for bus {pciBusNumber}. Numer of items {kvp.Count()}");
                }
                else
                {
                    // For example, on the GPU layout bus 5 resolves to DantePrimary, which gives
                    // order 3.
                    return s_netAdapterIdWiringDefaultOrder[kvp.Single().Key];
                }
            }
            else if (s_dfiIdToWmiDevDescriptionDictionary.Values.Any(item => string.Equals(item, hardwareName)))
            {
                // The Any check above already guarantees at least one match. A count other than 1
                // can therefore only mean two roles share the same hardware name.
                IEnumerable<KeyValuePair<NetAdapterId, string>> kvp = s_dfiIdToWmiDevDescriptionDictionary
                .Where(item => item.Value == hardwareName);

                if (kvp.Count() != 1)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "IdentifyAdapterPcbOrder: s_dfiIdToWmiDevDescriptionDictionary" +
                        $"contains multiple elements of type {hardwareName}. Numer of items {kvp.Count()}");
                }
                else
                {
                    {
                        return s_netAdapterIdWiringDefaultOrder[kvp.Single().Key];
                    }
                }
            }
            else if (pnpIdString.StartsWith(StarTechSPEX42PnpId) || pnpIdString.StartsWith(StarTechSPEX43PnpId))
            {
                // Adpater nic is the star tech SPEX42 or SPEX43
                int adapterPciBusNumber = GetPciBusNumberForAdapterMob(pnpIdString, string.Empty);
                
                // StarTech ports are matched by PCI bus number, with Lan on 6, DantePrimary on 7,
                // DanteSecondary on 8 and StudioIntegration on 9. The key is the slot bus, not the
                // index used by DetectStarTechPCIeCardAdapterWithId.
                IEnumerable<KeyValuePair<NetAdapterId, int>> kvp = s_starTechIdToPciNumberDictionary.Where(item => item.Value == adapterPciBusNumber);

                if (kvp.Count() != 1)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "IdentifyAdapterPcbOrder: s_starTechIdToPciNumberDictionary" +
                        $"returned an invalid number of item for bus {adapterPciBusNumber}. Numer of items {kvp.Count()}");
                }
                else
                {
                    return s_netAdapterIdWiringDefaultOrder[kvp.Single().Key];
                }
            }

            // Zero means no layout matched or the match was ambiguous. Valid orders start at 1.
            return 0;
        }

        /// <summary>
        /// Detection action for the different adapter types
        /// </summary>
        private string DetectionAction(List<string> availableAdaptersUniqueIdentifiers, NetAdapterId id)
        {
            string adapterUniqueIndentifier;

            // Com Express on-board ports are tried first. When that path reports it applies, its
            // result is returned as is, even if empty, and the DFI and StarTech checks are
            // skipped.
            if (DetectComExpressBoardAdapterWithId(availableAdaptersUniqueIdentifiers, id, out adapterUniqueIndentifier))
            {
                s_trace.TraceEvent(
                    string.IsNullOrEmpty(adapterUniqueIndentifier) ? TraceEventType.Warning : TraceEventType.Information,
                    0,
                    $"BroadcastFppAdapterDetection: {id} adapter detection. " +
                    (string.IsNullOrEmpty(adapterUniqueIndentifier) ? "Unable to find suitable adapter" : "Identified valid adapter " + adapterUniqueIndentifier));

                return adapterUniqueIndentifier;
            }

            // Only reached when the board is not a Com Express layout. The OCP roles are matched
            // by hardware name, and the remaining roles come from the StarTech card.
            switch (id)
            {
                case NetAdapterId.OcpPrimary:
                case NetAdapterId.OcpSecondary:
                    adapterUniqueIndentifier = DetectDfiBoardOcpAdapterWithId(availableAdaptersUniqueIdentifiers, id);
                    break;

                case NetAdapterId.DantePrimary:
                case NetAdapterId.DanteSecondary:
                case NetAdapterId.Lan:
                case NetAdapterId.StudioIntegration:
                    adapterUniqueIndentifier = DetectStarTechPCIeCardAdapterWithId(availableAdaptersUniqueIdentifiers, id);
                    break;

                default:
                    // Reached only for a role missing from both case groups.
                    throw new ArgumentOutOfRangeException(nameof(id), id, null);
            }

            s_trace.TraceEvent(
                string.IsNullOrEmpty(adapterUniqueIndentifier) ? TraceEventType.Warning : TraceEventType.Information,
                0,
                $"BroadcastFppAdapterDetection: {id.ToString()} adapter detection. " +
                (string.IsNullOrEmpty(adapterUniqueIndentifier) ? "Unable to find suitable adapter" : "Identified valid adapter " + adapterUniqueIndentifier));

            return adapterUniqueIndentifier;
        }

        /// <summary>
        /// Detection method to be called when the board has the ocp with one of the DFI PNP ids 
        /// </summary>
        private string DetectDfiBoardOcpAdapterWithId(List<string> availableAdaptersId, NetAdapterId id)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"DetectDfiBoardOcpAdapterWithId: detection for {id}");

            // Only the two OCP roles have a hardware name. Any other id logs an error and returns
            // empty.
            if (s_dfiIdToWmiDevDescriptionDictionary.TryGetValue(id, out string adapterName))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "DetectDfiBoardOcpAdapterWithId: description is " + adapterName);

                foreach (string adapterUniqueId in availableAdaptersId)
	            {
                    AdapterConfig config = NetworkAdapters.Instance.GetAdapterConfig(adapterUniqueId);
                    if (config != null)
                    {
                        string currName = config.HardwareName;

                        // The match is exact and case-sensitive. The first adapter with that name
                        // wins, so a second card with the same name is never chosen.
                        if (!string.IsNullOrWhiteSpace(currName) && adapterName.Equals(currName))
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, "DetectDfiBoardOcpAdapterWithId: found and returning " + adapterUniqueId);
                            return adapterUniqueId;
                        }
                    }
	            }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"DetectDfiBoardOcpAdapterWithId: bad id {id}");
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Detection method to be called when the board has the StarTech SPEX4S4 pcie card with matching PNP ID 
        /// </summary>
        private string DetectStarTechPCIeCardAdapterWithId(List<string> availableAdaptersId, NetAdapterId id)
        {
            string adapterUniqueId = string.Empty;

            // based on id, grab the dev index
            if (s_starTechIdToPciDevIndexDictionary.TryGetValue(id, out int adapterDeviceIndex))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"DetectStarTechPCIeCardAdapterWithId: detection for {id}");

                // returns the list of GUIDS for the adapter ids
                string[] spex42Adapters = GetIndexedAdaptersByPnpIdRoot(availableAdaptersId, StarTechSPEX42PnpId);
                string[] spex43Adapters = GetIndexedAdaptersByPnpIdRoot(availableAdaptersId, StarTechSPEX43PnpId);

                // based on dev index, grab the GUID to get the adapter
                if (spex43Adapters.Length == 4)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "DetectStarTechPCIeCardAdapterWithId: returning from spex43Adapters " + spex43Adapters[adapterDeviceIndex]);
                    return spex43Adapters[adapterDeviceIndex];
                }
                else if (spex42Adapters.Length == 4)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "DetectStarTechPCIeCardAdapterWithId: returning spex43Adapters " + spex42Adapters[adapterDeviceIndex]);
                    return spex42Adapters[adapterDeviceIndex];
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"DetectStarTechPCIeCardAdapterWithId: bad id {id}");
            }

            return adapterUniqueId;
        }
    }
}
