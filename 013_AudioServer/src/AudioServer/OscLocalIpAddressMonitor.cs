/*
 * Watches the IP address of one network adapter and passes each valid IPv4 value to the OSC device
 * settings manager and to a per-console assigner function. The constructor picks the
 * studio-integration adapter when that option is set and the LAN adapter otherwise. It subscribes
 * to the adapter's change event and sends the current address once. Later changes arrive through
 * OnIpAddressChanged and go through the same UpdateIpAddress path.
 */
namespace AudioServer
{
    using PRIRORA.AudioServer.OscControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.OscControl.Assigner;
    using PRIRORA.UtilsLib;

    internal class OscLocalIpAddressMonitor : Singleton<OscLocalIpAddressMonitor>
    {
        private readonly ConsoleOscIpAddressAssignerFunction consoleOscIpAddressFunction;

        public OscLocalIpAddressMonitor()
        {
            consoleOscIpAddressFunction = new ConsoleOscIpAddressAssignerFunction("ConsoleOscIpAddress", AssignerRegularity.PerConsole, 0, 0, "0.0.0.0", new[] { "Console OSC IP Address" });

            var adapterId = global::Options.Options.HasStudioIntegrationNic ? NetAdapterId.StudioIntegration : NetAdapterId.Lan;
            var adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);

            // If there is no adapter config, nothing is subscribed and no address is ever sent, so
            // the assigner function keeps its constructor value.
            if (adapterConfig == null)
            {
                tracer.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Could not get AdapterConfig for {0}.", adapterId);
                return;
            }

            adapterConfig.IpAddressChanged += OnIpAddressChanged;

            // Subscribing before reading the current address means a change that happens after the
            // subscription still reaches UpdateIpAddress.
            UpdateIpAddress(adapterConfig.IpAddress);
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource tracer
            = new PRIRORA.Severity.SeverityTraceSource(
                "OscLocalIpAddressMonitor",
                System.Diagnostics.SourceLevels.Warning);

        private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            UpdateIpAddress(e.NewIpAddress);
        }

        /// <summary>
        /// Null or non-IPv4 input is traced as an error and dropped, so neither consumer sees it.
        /// On success the settings manager is updated before the value is sent to the assigner.
        /// </summary>
        private void UpdateIpAddress(string ipAddress)
        {
            if (ipAddress == null)
            {
                tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ipAddress was null.");
                return;
            }

            if (!IpAddressUtils.ValidIpv4String(ipAddress))
            {
                tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ipAddress was invalid.");
                return;
            }

            Singleton<OscDeviceSettingsManager>.Instance.UpdateLocalIp(ipAddress);
            consoleOscIpAddressFunction.TrySendValue(ipAddress);
        }
    }
}
