/*
 * Detection set with only a LAN entry, whose action logs an error and adds nothing, so
 * DetectAdapter for Lan raises no AdapterDetected event and any other id is logged as invalid by
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// Fallback adapter detection
    /// </summary>
    public class FallbackAdapterDetection : AdapterDetection
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FallbackAdapterDetection()
        {
            DetectionActions = new Dictionary<NetAdapterId, Action<List<ManagementObject>>>
            {
                { NetAdapterId.Lan, DetectLan },
            };
        }

        /// <summary>
        /// Callback for LAN detection.
        /// </summary>
        /// <param name="obj"></param>
        private void DetectLan(List<ManagementObject> obj)
        {
            s_trace.TraceEvent(TraceEventType.Error, 0, "DetectLan called for FallbackAdapterDetection");
        }
    }
}
