/*
 * Identifies adapters on a COM Express board by pairing a per-id PnP ID fragment with the PCI bus
 * number that id is expected to sit on. Derived classes supply three tables: PnP fragments by id,
 * and expected bus numbers by id for boards with and without a PCIe GPU.
 * DetectComExpressBoardAdapterWithId checks each candidate adapter's PnP ID and then its WMI bus
 * number against the expected value. Which bus table applies depends on a WMI scan of video
 * controllers, which runs once and is cached in a static field shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

using PRIRORA.UtilsLib.Platform;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public abstract class BroadcastAdapterDetection : AdapterDetection
    {
        /// <summary>
        /// Null until the first GetComExpressIdToPciBusNumDictionary call; after that, the cached
        /// answer is used for the rest of the process, including by other instances.
        /// </summary>
        private static bool? s_matroxGpuDetected;
        /// <summary>
        /// These PnP ID fragments are matched as substrings against adapter and video controller
        /// PnP IDs.
        /// </summary>
        protected const string ComExpressIntelI219LmPnpId = "VEN_8086&DEV_15BB&SUBSYS_00008086&REV_10";
        protected const string ComExpressIntelI210PnpId = "VEN_8086&DEV_157B&SUBSYS_00008086&REV_03";
        protected const string MatroxM9120PlusLpPnpId = "VEN_102B&DEV_0540&SUBSYS_2180102B";

        public abstract Dictionary<NetAdapterId, int> ComExpressIdToPciBusNumDictionaryWithGpu { get; }
        public abstract Dictionary<NetAdapterId, int> ComExpressIdToPciBusNumDictionaryNoGpu { get; }
        public abstract Dictionary<NetAdapterId, string> ComExpressIdToPnpDeviceIdDictionary { get; }

        /// <summary>
        /// Returns true with the first adapter whose PnP ID contains the id's fragment and whose
        /// bus number equals the expected one. An id missing from the PnP table, or no such
        /// adapter, gives false and an empty string.
        /// </summary>
        protected bool DetectComExpressBoardAdapterWithId(List<string> adaptersId, NetAdapterId id, out string adapterToSave)
        {
            adapterToSave = string.Empty;

            if (ComExpressIdToPnpDeviceIdDictionary.TryGetValue(id, out var pnpDeviceId))
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, $"DetectComExpressBoardAdapterWithId: detection for {id}");

                var pciBusNumber = GetPciBusNumberForComExpressAdapterForId(id);

                foreach (var adapterId in adaptersId)
                {
                    var pnpDeviceRes = GetMatchingPnpDeviceForDeviceId(adapterId, pnpDeviceId);
                    if (!string.IsNullOrWhiteSpace(pnpDeviceRes))
                    {
                        var adapterDescription = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId)?.ConnectionName;
                        // Each PnP match costs a separate Win32_DeviceBus query.
                        var pciBusNumberRes = GetPciBusNumberForAdapterMob(pnpDeviceRes, adapterDescription);
                        // A PnP match on a different bus is another adapter with the same PnP
                        // fragment, so the search moves on to the next candidate.
                        if (pciBusNumberRes != pciBusNumber)
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"DetectComExpressBoardAdapterWithId: got bus number {pciBusNumberRes} instead of {pciBusNumber} for {id}, continue");
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Information, 0, $"DetectComExpressBoardAdapterWithId: got bus number {pciBusNumberRes} for {id}. It is done!");
                            adapterToSave = adapterId;
                            return true;
                        }
                    }
                }
            }

            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"DetectComExpressBoardAdapterWithId: bad id {id}");
            return false;
        }

        /// <summary>
        /// Returns -1 when the selected table has no entry for id.
        /// </summary>
        protected int GetPciBusNumberForComExpressAdapterForId(NetAdapterId id)
        {
            int pciBusNumber;

            if (GetComExpressIdToPciBusNumDictionary().TryGetValue(id, out pciBusNumber))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"GetPciBusNumberForComExpressAdapterForId: found pciBusNumber {pciBusNumber}");
                return pciBusNumber;
            }

            s_trace.TraceEvent(TraceEventType.Error, 0, $"GetPciBusNumberForComExpressAdapterForId: bad id {id}");
            return -1;
        }

        protected Dictionary<NetAdapterId, int> GetComExpressIdToPciBusNumDictionary()
        {
            if (!s_matroxGpuDetected.HasValue)
            {
                s_matroxGpuDetected = GpuDeviceWithPnpIdExists(MatroxM9120PlusLpPnpId);
                if (s_matroxGpuDetected.Value)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Using alternative bus numbering as PCIe GPU is present");
                }
            }

            // A present GPU changes the bus numbering, so the table is chosen from the cached
            // flag.
            return s_matroxGpuDetected.Value ? ComExpressIdToPciBusNumDictionaryWithGpu : ComExpressIdToPciBusNumDictionaryNoGpu;
        }

        /// <summary>
        /// Returns true as soon as any video controller's PnP ID contains gpuPnpId, and false when
        /// none does.
        /// </summary>
        private bool GpuDeviceWithPnpIdExists(string gpuPnpId)
        {
            using (var videoControllerQuery = new WmiQuery(@"SELECT * FROM Win32_VideoController", s_trace))
            {
                videoControllerQuery.Run();

                foreach (var videoController in videoControllerQuery.ResultsList)
                {
                    var pnpId = (string)videoController.GetPropertyValue("PNPDeviceID");
                    var description = AdapterWmiUtils.GetDescription(videoController);
                    // A video controller may report no PNPDeviceID; it is then skipped.
                    if (pnpId != null && pnpId.Contains(gpuPnpId))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Found Device \"{description}\" with PnP ID {gpuPnpId}");
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
