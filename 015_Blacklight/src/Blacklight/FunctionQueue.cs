/*
 * Drives the TDM state of a Blacklight MADI driver's primary MADI ports.
 * ReplacePartitionAndReplacePage turns ports on or off according to the sample rate and the device
 * type. ExitComponentAndReplacePage chooses a TDM scheme and pushes it to every MADI connector. It
 * then asks DriveSettings for a configuration matching the port index and applies that
 * configuration to the connectors.
 */
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class FunctionQueue : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;
        private readonly SeverityTraceSource traceSource;
        private readonly MadiOnBlacklightDriver madiDriver;
        private readonly IProvidesBlacklightPortMode portModeProvider;
        public FunctionQueue(IBlacklightEnvironment environment, MadiOnBlacklightDriver madiDriver, IProvidesBlacklightPortMode portModeProvider, SeverityTraceSource traceSource)
        {
            this.environment = environment;
            this.madiDriver = madiDriver;
            this.portModeProvider = portModeProvider;
            this.traceSource = traceSource;
        }

        internal void ReplacePartitionAndReplacePage(BlacklightDeviceType deviceType)
        {
            // At SampleRate._48000 with a bridge device type, only MADI ports with host index 0 to
            // 3 stay active; in every other case all ports are activated.
            bool limitActivePorts = environment.SampleRateStatus.SampleRate == SampleRate._48000 && deviceType.IsBridgeDeviceType();
            foreach (PrimaryMadiPortDriver madiPort in madiDriver.PrimaryMadiPortDrivers)
            {
                madiPort.IsActive = !limitActivePorts || madiPort.IndexOnHost < 4;
            }
        }

        internal void ExitComponentAndReplacePage(int portIndex)
        {
            // ApplyTdmScheme runs before the lookup, so the connectors get the new scheme even
            // when no configuration comes back. The configuration is disposed after it has been
            // applied.
            using (DomainTree configuration = DriveSettings.SearchActivity(ApplyTdmScheme(), portIndex, environment.SampleRateStatus))
            {
                if (configuration == null)
                {
                    return;
                }

                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", new object[]
                {
                    this,
                    configuration
                });
                configuration.OpenResourceAndReplacePage(madiDriver.PrimaryMadiPortDrivers.Select(madiPort => madiPort.MadiConnector));
            }
        }

        private TdmScheme ApplyTdmScheme()
        {
            TdmScheme scheme = GetTdmScheme();
            madiDriver.PrimaryMadiPortDrivers.ForEach(madiPort => madiPort.MadiConnector.SetTdmScheme(scheme));
            return scheme;
        }

        /// <summary>
        /// The result is Bridge when port modes are supported and the provider reports bridge mode,
        /// or when locking to MADI over Blacklight is not possible. Otherwise it is MadiNet.
        /// </summary>
        private TdmScheme GetTdmScheme()
        {
            if (Options.Options.SupportsBlacklightPortModes && portModeProvider.BlacklightPortMode.IsBridgeMode())
            {
                return TdmScheme.Bridge;
            }

            if (!Options.Options.CanLockToMadiOverBlacklight)
            {
                return TdmScheme.Bridge;
            }

            return TdmScheme.MadiNet;
        }
    }
}
