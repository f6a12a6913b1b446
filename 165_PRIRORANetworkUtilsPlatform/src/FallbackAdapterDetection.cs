using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Fallback Adapter Detection class
    /// </summary>
    public class FallbackAdapterDetection : AdapterDetection
    {
        /// <summary>
        /// Initialises a new instance of the FallbackAdapterDetection class.
        /// </summary>
        public FallbackAdapterDetection()
        {
            // Only Lan has a detection action. FindBestAdapter would throw KeyNotFoundException
            // for any other role on this detection.
            DetectionActions = new Dictionary<NetAdapterId, Func<List<string>, string>>
            {
                { NetAdapterId.Lan, DetectLan }
            };
        }

        private string DetectLan(List<string> availableAdaptersUniqueIdentifiers)
        {
            // This always returns empty, so Lan is never auto-detected and is left to a saved or
            // manual selection.
            s_trace.TraceEvent(TraceEventType.Error, 0, "DetectLan called for FallbackAdapterDetection");
            return string.Empty;
        }

        /// <summary>
        /// The fallback detection does not identify a PCB order.
        /// </summary>
        /// <param name="hardwareName">The adapter's hardware name.</param>
        /// <param name="pnpIdString">The adapter's PNP ID string.</param>
        /// <returns>Always 0.</returns>
        public override int IdentifyAdapterPcbOrder(string hardwareName, string pnpIdString)
        {
            return 0;
        }
    }
}
