/*
 * Batches update requests and, when the batcher fires, sends one text command to the Spacemap
 * device naming this host's address and the configured incoming port. RequestUpdate only signals
 * the batcher, created with a 100 ms timeout, and SendUpdateRequest builds the command from the
 * first Spacemap entry in the device settings manager.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Spacemap
{
    public class SpacemapUpdateRequester
    {
        private const int TimeoutMs = 100;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(@"SpacemapUpdateRequester");
        private static readonly DeviceParameterId s_requestUpdateParameterId = SpacemapOscProtocol.RequestUpdateParameterId;
        private readonly NoArgumentsBatcher m_batcher;

        public SpacemapUpdateRequester()
        {
            m_batcher = new NoArgumentsBatcher(@"SpacemapUpdateRequestBatcher", s_trace, SendUpdateRequest, TimeoutMs);
        }

        internal TranslatingOscDevice Device { get; set; }

        public void RequestUpdate()
        {
            m_batcher.RequestToCallAction();
        }

        private void SendUpdateRequest()
        {
            // Reads the property once so the null check and the send use the same device.
            var device = Device;
            if (device == null)
            {
                return;
            }

            var deviceData = Singleton<OscDeviceSettingsManager>.Instance
                .GetSettingsOfDeviceType(OscDeviceType.Spacemap).OscDevices.FirstOrDefault();
            if (deviceData == null)
            {
                return;
            }

            var isLocalHostAddress = IPAddress.TryParse(deviceData.IpAddress, out var remoteIpAddress) && IPAddress.IsLoopback(remoteIpAddress);
            var ipAddress = isLocalHostAddress
                ? IPAddress.Loopback.ToString()
                : Singleton<OscDeviceSettingsManager>.Instance.LocalIpAddress.ToString();
            var incomingPort = deviceData.IncomingPort;
            var cmd = $@"osc /dmixerd/resendallosc (string){ipAddress},(int32){incomingPort}";

            s_trace.TraceEvent(TraceEventType.Information, 0, @"Sending Spacemap update request");
            device.SendMessage(s_requestUpdateParameterId, cmd);
        }
    }
}
