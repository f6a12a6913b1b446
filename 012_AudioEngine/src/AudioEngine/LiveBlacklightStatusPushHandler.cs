/*
 * Handles Live device status pushes from the active DSP connection only, turning each one into two
 * statuses: index 0 from the core versions and index 1 from the Brooklyn versions. Each goes
 * through ClearView, which stores it by rank/port and announces it once the HC status for that
 * rank/port is known. All five non-None HC types are allowed, so none of them is forced to None.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine {
    /// <summary>
    /// Serializes Live status push handling
    /// </summary>
    internal class LiveBlacklightStatusPushHandler : BlacklightStatusPushHandler {
    #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveBlacklightStatusPushHandler"/> class.
        /// </summary>
        /// <param name="newDspConnections">DSP connections.</param>
        internal LiveBlacklightStatusPushHandler(DspConnections newDspConnections)
            : base(newDspConnections, LIVE_DEVICES_SUPPORTED) {
            DspConnections.SaveEditor((ushort)MessageIds.LiveDeviceStatus, HandlePushMessage);
        }
        #endregion

        #region Constants & Fields
        private static readonly SeverityTraceSource mLiveBlacklightStatusPushHandlerTs = new SeverityTraceSource("LiveBlacklightStatusPushHandler", SourceLevels.Information);

        /// <summary>
        /// HC device types supported for Live.
        /// </summary>
        private static readonly HashSet<HcDeviceType> LIVE_DEVICES_SUPPORTED = new HashSet<HcDeviceType>() {
            HcDeviceType.UsbcA,
            HcDeviceType.UsbcB,
            HcDeviceType.Tacky,
            HcDeviceType.Tape,
            HcDeviceType.RedEye
        };
        #endregion

        #region Methods

        /// <summary>
        /// Handles the Live device status push message.
        /// </summary>
        /// <param name="settings">Live device setting message.</param>
        internal override void HandlePushMessage(PluginSettings settings) {
            // Pushes from a connection that is not the active one are dropped before any value is
            // taken, so the stored statuses keep their last active values.
            if (!DspConnections.MessageSourceIsActiveConnection(settings.NavigateForm)) {
                return;
            }

            // The four values are assigned lower, lower, upper, upper, so the core pair is the
            // first and third value and the Brooklyn pair the second and fourth.
            uint lCoreLowerVersion = settings.SaveEditor();
            uint lBrooklynLowerVersion = settings.SaveEditor();
            
            uint lCoreUpperVersion = settings.SaveEditor();
            uint lBrooklynUpperVersion = settings.SaveEditor();

            ClearView(BlacklightDeviceStatus.BuildForLive(0, lCoreLowerVersion, lCoreUpperVersion));
            ClearView(BlacklightDeviceStatus.BuildForLive(1, lBrooklynLowerVersion, lBrooklynUpperVersion));
            // This check skips building the format strings unless Verbose tracing is on; Port 1
            // and Port 2 in the text are indexes 0 and 1.
            if (mLiveBlacklightStatusPushHandlerTs.Switch.ShouldTrace(TraceEventType.Verbose)) {
                mLiveBlacklightStatusPushHandlerTs.TraceEvent(TraceEventType.Verbose, 0, String.Format("BlacklightDeviceStatus (Port 1) LowerVer {0}, UpperVer {1}", lCoreLowerVersion, lCoreUpperVersion));
                mLiveBlacklightStatusPushHandlerTs.TraceEvent(TraceEventType.Verbose, 0, String.Format("BlacklightDeviceStatus (Port 2) LowerVer {0}, UpperVer {1}", lBrooklynLowerVersion, lBrooklynUpperVersion));
            }
        }
        #endregion
    }
}
