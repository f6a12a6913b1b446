/*
 * Detection rules for six roles. LAN, the two Dante roles and studio integration are taken by
 * position from one four-port PCI card: each action collects the adapters that match either of two
 * PnP ID strings, ordered by PCI bus index, and when exactly four match it takes position 0, 1, 2
 * or 3 respectively. The list for the second ID is used first. The two OCP roles are matched by
 * exact Description against fixed name lists.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace PRIRORA.NetworkUtils
{
    internal class BroadcastAdapterDetection : AdapterDetection
    {
        // StarTech dual-port gigabit ethernet PCI-e card P/N ST2000SPEXD4 REV E + REV C (StarTech changed post-sale for some reason - it's the same thing)
        private const string StarTechSPEX42PnpId = @"VEN_10EC&DEV_8168&SUBSYS_012310EC&REV_06";
        /// <summary>
        /// The two IDs differ only in the revision suffix, so a card is recognised with either
        /// value.
        /// </summary>
        private const string StarTechSPEX43PnpId = @"VEN_10EC&DEV_8168&SUBSYS_012310EC&REV_0C";

        public BroadcastAdapterDetection()
        {
            DetectionActions = new Dictionary<NetAdapterId, Action<List<ManagementObject>>>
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
        /// Matched with List.Contains, so the description must equal an entry exactly, including
        /// case.
        /// </summary>
        private static readonly List<string> PrimaryDfiAdapterNames = new List<string>
        {
            "Intel(R) Ethernet Connection I217-LM",
        };

        private static readonly List<string> SecondaryDfiAdapterNames = new List<string>
        {
            "Intel(R) I210 Gigabit Network Connection",
        };

        /// <summary>
        /// Detects the LAN adapter.
        /// </summary>
        /// <param name="infoObs"></param>
        private void DetectLan(List<ManagementObject> infoObs)
        {
            // Both lists are rebuilt on every call and each build runs its own Win32_DeviceBus
            // query, so a full detection can run that query eight times.
            ManagementObject[] sptAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX42PnpId);
            ManagementObject[] sptNewAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX43PnpId);
            // Exactly four adapters are needed; with three or five matches nothing is added. When
            // both lists hold four, the second-ID list wins.
            if (sptNewAdapters.Length == 4)
            {
                AddAdapter(NetAdapterId.Lan, sptNewAdapters[0]);
            }
            else if (sptAdapters.Length == 4)
            {
                AddAdapter(NetAdapterId.Lan, sptAdapters[0]);
            }
        }

        private void DetectOcpPrimary(List<ManagementObject> infoObs)
        {
            foreach (var mob in infoObs)
            {
                var descr = (string)mob.GetPropertyValue(@"Description");
                // Every matching object is added, so two adapters with the listed description
                // raise two events for the same role.
                if (!string.IsNullOrWhiteSpace(descr) && PrimaryDfiAdapterNames.Contains(descr))
                {
                    AddAdapter(NetAdapterId.OcpPrimary, mob);
                }
            }
        }

        private void DetectOcpSecondary(List<ManagementObject> infoObs)
        {
            foreach (var mob in infoObs)
            {
                var descr = (string)mob.GetPropertyValue(@"Description");
                if (!string.IsNullOrWhiteSpace(descr) && SecondaryDfiAdapterNames.Contains(descr))
                {
                    AddAdapter(NetAdapterId.OcpSecondary, mob);
                }
            }
        }

        private void DetectDantePrimary(List<ManagementObject> infoObs)
        {
            ManagementObject[] sptAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX42PnpId);
            ManagementObject[] sptNewAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX43PnpId);
            if (sptNewAdapters.Length == 4)
            {
                // Position 1 of the bus-ordered list, the second-lowest bus index.
                AddAdapter(NetAdapterId.DantePrimary, sptNewAdapters[1]);
            }
            else if (sptAdapters.Length == 4)
            {
                AddAdapter(NetAdapterId.DantePrimary, sptAdapters[1]);
            }
        }

        private void DetectDanteSecondary(List<ManagementObject> infoObs)
        {
            ManagementObject[] sptAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX42PnpId);
            ManagementObject[] sptNewAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX43PnpId);
            if (sptNewAdapters.Length == 4)
            {
                // Position 2, the third-lowest bus index.
                AddAdapter(NetAdapterId.DanteSecondary, sptNewAdapters[2]);
            }
            else if (sptAdapters.Length == 4)
            {
                AddAdapter(NetAdapterId.DanteSecondary, sptAdapters[2]);
            }
        }

        /// <summary>
        /// Detects the STUDIO integration ethernet adapter.
        /// </summary>
        /// <param name="infoObs"></param>
        private void DetectStudioIntegration(List<ManagementObject> infoObs)
        {
            ManagementObject[] sptAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX42PnpId);
            ManagementObject[] sptNewAdapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEX43PnpId);
            if (sptNewAdapters.Length == 4)
            {
                // Position 3, the highest bus index of the four.
                AddAdapter(NetAdapterId.StudioIntegration, sptNewAdapters[3]);
            }
            else if (sptAdapters.Length == 4)
            {
                AddAdapter(NetAdapterId.StudioIntegration, sptAdapters[3]);
            }
        }
    }
}
