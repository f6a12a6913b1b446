/*
 * Detection rules for four roles. OCP primary and LAN are matched by exact Description. Each Dante
 * role first looks for two PCI adapters by PnP ID, ordered by PCI bus index, and tries the second
 * revision only when the first does not give exactly two. If neither gives two, it falls back to
 * two USB adapters ordered by port number. The PCI and USB paths give the primary role opposite
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// Live adapter detection.
    /// </summary>
    internal class LiveAdapterDetection : AdapterDetection
    {
        // StarTech dual-port gigabit ethernet PCI-e card P/N ST2000SPEXD4 REV E
        private const string StarTechSPEXD4PnpIdRevE = @"VEN_10EC&DEV_8168&SUBSYS_012310EC&REV_06";
        // StarTech dual-port gigabit ethernet PCI-e card P/N ST2000SPEXD4 REV 2
        private const string StarTechSPEXD4PnpIdRev2 = @"VEN_10EC&DEV_8168&SUBSYS_012310EC&REV_15";

        // StarTech USB 3.0 Dual Port GbE Network Adapter
        private const string StarTechUSB32000SPTPnpId = @"VID_0B95&PID_1790";

        /// <summary>
        /// Compared with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        private const string LanAdapterName = "Intel(R) 82574L Gigabit Network Connection";

        /// <summary>
        /// Configures the action mapping.
        /// </summary>
        public LiveAdapterDetection()
        {
            // There is no OcpSecondary or StudioIntegration entry, so DetectAdapter for those ids
            // only logs an invalid id.
            DetectionActions = new Dictionary<NetAdapterId, Action<List<ManagementObject>>>
            {
                { NetAdapterId.OcpPrimary, DetectOcpPrimary },
                { NetAdapterId.DantePrimary, DetectDantePrimary }, 
                { NetAdapterId.DanteSecondary, DetectDanteSecondary }, 
                { NetAdapterId.Lan, DetectLan }, 
            };
        }

        private static readonly List<string> s_primaryOcpAdapterNames = new List<string>
        {
            // Intel 82579LM
            "Intel(R) 82579LM Gigabit Network Connection", 
        };

        /// <summary>
        /// Detects the primary OCP adapter.
        /// </summary>
        /// <param name="infoObs"></param>
        private void DetectOcpPrimary(List<ManagementObject> infoObs)
        {
            foreach (ManagementObject mob in infoObs)
            {
                var descr = (string)mob.GetPropertyValue(@"Description");
                if (!string.IsNullOrWhiteSpace(descr) && s_primaryOcpAdapterNames.Contains(descr))
                {
                    AddAdapter(NetAdapterId.OcpPrimary, mob);
                }
            }
        }
        private void DetectDantePrimary(List<ManagementObject> infoObs)
        {
            // The USB search runs only when the PCI search did not find exactly two adapters.
            if (!DetectPciDanteAdapters(infoObs, NetAdapterId.DantePrimary))
            {
                DetectUsbDanteAdapters(infoObs, NetAdapterId.DantePrimary);
            }
        }
        private void DetectDanteSecondary(List<ManagementObject> infoObs)
        {
            if (!DetectPciDanteAdapters(infoObs, NetAdapterId.DanteSecondary))
            {
                DetectUsbDanteAdapters(infoObs, NetAdapterId.DanteSecondary);
            }
        }

        /// <summary>
        /// Detects the LAN adapter.
        /// </summary>
        /// <param name="infoObs"></param>
        private void DetectLan(List<ManagementObject> infoObs)
        {
            foreach (ManagementObject mob in infoObs)
            {
                var descr = (string)mob.GetPropertyValue(@"Description");
                if (!string.IsNullOrWhiteSpace(descr) && (descr.Equals(LanAdapterName)))
                {
                    AddAdapter(NetAdapterId.Lan, mob);
                }
            }
        }

        /// <summary>
        /// Detects PCI dante adapters.
        /// </summary>
        /// <param name="infoObs"></param>
        /// <param name="danteId"></param>
        /// <returns></returns>
        private bool DetectPciDanteAdapters(List<ManagementObject> infoObs, NetAdapterId danteId)
        {
            ManagementObject[] adapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEXD4PnpIdRevE);
            // The second revision is tried for any count other than two, including zero, one and
            // three.
            if (adapters.Length != 2)
            {
                adapters = GetIndexedAdaptersWithPnpId(infoObs, StarTechSPEXD4PnpIdRev2);
            }

            if (adapters.Length == 2)
            {
                // On PCI the primary takes the higher bus index; with adapters on buses 2 and 5,
                // primary gets bus 5 and secondary gets bus 2.
                if (danteId == NetAdapterId.DantePrimary)
                {
                    AddAdapter(danteId, adapters[1]);
                }
                if (danteId == NetAdapterId.DanteSecondary)
                {
                    AddAdapter(danteId, adapters[0]);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Detects the dante USB adapters.
        /// </summary>
        /// <param name="infoObs"></param>
        /// <param name="danteId"></param>
        /// <returns></returns>
        private bool DetectUsbDanteAdapters(List<ManagementObject> infoObs, NetAdapterId danteId)
        {
            // The USB root is a vendor/product ID substring, and the matches are ordered by the
            // port number read from the registry.
            ManagementObject[] mobs = GetIndexedAdaptersWithUsbPnpId(infoObs, StarTechUSB32000SPTPnpId);
            bool foundIt = (mobs.Length == 2);
            if (foundIt)
            {
                // On USB the primary takes the lower port number, the reverse of the PCI rule.
                if (danteId == NetAdapterId.DantePrimary)
                {
                    AddAdapter(danteId, mobs[0]);
                }
                if (danteId == NetAdapterId.DanteSecondary)
                {
                    AddAdapter(danteId, mobs[1]);
                }
            }

            return foundIt;
        }
    }
}
