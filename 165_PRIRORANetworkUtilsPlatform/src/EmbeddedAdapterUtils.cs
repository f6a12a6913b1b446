using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Host Connection that help handle discovery, selectio, and scope setting for Host Connections
    /// </summary>
    public class EmbeddedAdapterUtils : AdapterUtils
    {
        /// <summary>
        /// Trace source for the EmbeddedAdapterUtils class
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EmbeddedAdapterUtils", SourceLevels.Information);

        /// <summary>
        /// The detection info provided at the initialisation
        /// </summary>
        private readonly AdapterDetection m_detectionInfo;

        /// <summary>
        /// Initialises a new instance of the EmbeddedAdapterUtils class.
        /// </summary>
        public EmbeddedAdapterUtils(AdapterDetection detectionInfo, DetectionScope detectionScope, bool saveAdapterSelectionOnDisk)
            : base("Embedded", detectionInfo, detectionScope, s_trace, saveAdapterSelectionOnDisk)
        {
            m_detectionInfo = detectionInfo;
        }

        /// <summary>
        /// Find adapters.
        /// </summary>
        /// <param name="discoveryHasFinished">Boolean value indicating whether discovery has finished.</param>
        public Dictionary<NetAdapterId, bool> FindAdapters(bool discoveryHasFinished = false)
        {
            var notAssignedAdapters = new List<NetAdapterId>();

            // Unassigned roles are copied into a list first, because the assignment below may
            // change AdaptersAssigned while it is being walked.
            AdaptersAssigned.ForEach(x =>
            {
                if (!x.Value)
                {
                    notAssignedAdapters.Add(x.Key);
                }
            });

            // Loop through all not assigned adapters, if a saved adapter does exist for an Adapter ID, or we can find a new suitable adapter, then assign it
            foreach (NetAdapterId adapterToAssign in notAssignedAdapters)
            {
                // Lan has its own path. Once discovery has finished, it can accept an adapter even
                // when host-provider initialisation fails.
                if (adapterToAssign == NetAdapterId.Lan)
                {
                    // (Should) Always select something for the Lan network when discovered due to PoE switch active topological scanning
                    IdentifyLanAdapter(discoveryHasFinished);
                    continue;
                }

                // A saved selection wins over detection. The other roles pass false, so
                // host-provider initialisation is never forced for them.
                if (FindLatestSavedAdapter(adapterToAssign) != null || FindBestAdapter(adapterToAssign, false))
                {
                    s_trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "FindAdapters: saved adapter or a best available found for {0}.",
                        adapterToAssign.ToString());
                    continue;
                }

                // no best adapter identified
                if (discoveryHasFinished)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "FindAdapters: saved adapter or a best available not found for {0}.",
                        adapterToAssign.ToString());
                }
            }

            return AdaptersAssigned;
        }
        
        /// <summary>
        /// When running as broadcast network on the FPP, the lan adapter is required for for the licence manager service to start (although conceptually irrelevant to the licence validation)
        /// Find a valid FAdapter for the Licence validation within the FPP
        /// </summary>
        public string FindLicenceAdapter()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "EmbeddedAdapterUtils.FindLicenceAdapter has been invoked.");
            
            Func<List<string>, string> lanAction = m_detectionInfo.DetectionActions[NetAdapterId.Lan];
            // The indexer throws KeyNotFoundException when no Lan entry exists, so this check only
            // covers an entry explicitly set to null.
            if (lanAction == null)
            {
                s_trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "EmbeddedAdapterUtils.FindLicenceAdapter. No detection action provided for the adapter identification.");
                return null;
            }

            string bestAdapter = lanAction?.Invoke(AvailableAdaptersUniqueIdentifiers);
            if (string.IsNullOrWhiteSpace(bestAdapter))
            {
                s_trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "EmbeddedAdapterUtils.FindLicenceAdapter: unable to identify a valid licence adapter");
                return null;
            }

            s_trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "EmbeddedAdapterUtils.FindLicenceAdapter: a valid licence adapter has been identified");
            return bestAdapter;
        }

        /// <summary>
        /// Identify the LAN adapter in the FPP, as it is required when running as a broadcast network (and hence Lan is always identified)
        /// </summary>
        private void IdentifyLanAdapter(bool discoveryHasFinished = false)
        {
            // A Lan selection saved on disk takes precedence over detection.
            if (FindLatestSavedAdapter(NetAdapterId.Lan) != null)
            {
                return;
            }

            // If no adapter can be loaded from previous disk settings, attempt to find an Adapter to use from Host Provider.
            if (FindBestAdapter(NetAdapterId.Lan, discoveryHasFinished))
            {
                return;
            }

            s_trace.TraceEvent(TraceEventType.Warning, 0, "IdentifyLanAdapter: No configurable LAN adapter was found!");
        }

        /// <summary>
        /// Finds the best available adapter based upon the detection action for the provided adapter Id.
        /// </summary>
        private bool FindBestAdapter(NetAdapterId adapterToAssign, bool discoveryHasFinished = false)
        {
            // This throws KeyNotFoundException for a role that has no entry in DetectionActions.
            Func<List<string>, string> bestAdapterFunc = m_detectionInfo.DetectionActions[adapterToAssign];
            if (bestAdapterFunc == null)
            {
                s_trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "EmbeddedAdapterUtils.FindBestAdapter: no saved adapter for {0}. No detection action provided. User should manually select",
                    adapterToAssign);

                return false;
            }

            string bestAdapter = bestAdapterFunc?.Invoke(AvailableAdaptersUniqueIdentifiers);
            if (string.IsNullOrWhiteSpace(bestAdapter))
            {
                s_trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "EmbeddedAdapterUtils.FindBestAdapter: unable to identify a valid adapter for {0}.",
                    adapterToAssign);

                return false;
            }

            if (adapterToAssign == NetAdapterId.Lan)
            {
                AdapterConfig lanAdapter = NetworkAdapters.Instance.GetAdapterConfig(bestAdapter);
                
                // Loopback is substituted for an invalid address before InitialiseFromHostProvider
                // is called.
                lanAdapter = SetLanAdapterIpAddressToLoopbackIfInvalid(lanAdapter);

                // Before discovery finishes, an initialisation failure leaves Lan unassigned so a
                // later poll can retry. After it finishes, the adapter is assigned anyway.
                if (!InitialiseFromHostProvider(lanAdapter, discoveryHasFinished) && !discoveryHasFinished)
                {
                    return false;
                }
            }

            AssignCurrentAdapter(adapterToAssign, bestAdapter);
            return true;
        }
    }
}
