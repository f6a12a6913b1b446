/*
 * Extends BlacklightHardwareStatusPushHandler with a fixed set of five supported device types. It
 * also hands DeployCommand to the connections under code 65. Each such message from the active
 * connection carries four version values. These are combined into a BlacklightDeviceStatus for
 * port 0 and one for port 1, and each is passed to ReplacePage.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class LiveBlacklightStatusPushHandler : BlacklightHardwareStatusPushHandler
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "LiveBlacklightStatusPushHandler", SourceLevels.Information);

        private static readonly HashSet<HcDeviceType> s_supportedDeviceTypes = new HashSet<HcDeviceType>
                                                        {
                                                            HcDeviceType.ZenleLinBridge,
                                                            HcDeviceType.ZenleLinBridgeSrc,
                                                            HcDeviceType.BlacklightBridge,
                                                            HcDeviceType.BlacklightBridgeSrc,
                                                            HcDeviceType.XLightBridge
                                                        };

        internal LiveBlacklightStatusPushHandler(DspConnections connections) :
            base(connections, s_supportedDeviceTypes)
        {
            DspConnections.ShowBitmap(65, DeployCommand);
        }

        internal override void DeployCommand(ConnectionConverter message)
        {
            // Messages from a connection other than the active one are dropped before any value is
            // read.
            if (!DspConnections.MessageSourceIsActiveConnection(message.CloseBookmark))
            {
                return;
            }

            // Parse the received data
            var version0Low = message.SaveStub();
            var version1Low = message.SaveStub();
            var version0High = message.SaveStub();
            var version1High = message.SaveStub();

            ReplacePage(BlacklightDeviceStatus.BuildForLive(0, version0Low, version0High));
            ReplacePage(BlacklightDeviceStatus.BuildForLive(1, version1Low, version1High));

            // The check skips building the interpolated strings when verbose tracing is off. The
            // trace text numbers the ports 1 and 2 for indexes 0 and 1.
            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"BlacklightDeviceStatus (Port 1) LowerVer {version0Low}, UpperVer {version0High}");

                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"BlacklightDeviceStatus (Port 2) LowerVer {version1Low}, UpperVer {version1High}");
            }
        }
    }
}
