using System;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Helper class for establishing blacklight port TDM configurations.
    /// </summary>
    internal class ViewSettings : DisposableObject
    {
        /// <summary>
        /// COMPONENT that will provide sample rate to use for TDM configuration.
        /// </summary>
        private readonly IBlacklightEnvironment environment;

        private readonly SeverityTraceSource traceSource;

        /// <summary>
        /// Collection of driver objects.
        /// </summary>
        private readonly MadiOnBlacklightDriver madiOnBlacklightDriver;

        /// <summary>Provider of create device mode.</summary>
        private readonly IProvidesBlacklightPortMode portModeProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewSettings"/> class.
        /// </summary>
        /// <param name="sampleRateProvider">Provider of sample rate to to use for TDM configuratino.</param>
        /// <param name="madiOnBlacklightDriver">Provider of blacklight MADI ports requiring TDM configuratino.</param>
        /// <param name="portModeProvider">Provider of the blacklight port mode.</param>
        /// <param name="traceSource">Trace source for diagnostics.</param>
        public ViewSettings(
            IBlacklightEnvironment sampleRateProvider,
            MadiOnBlacklightDriver madiOnBlacklightDriver,
            IProvidesBlacklightPortMode portModeProvider,
            SeverityTraceSource traceSource
        )
        {
            environment = sampleRateProvider;
            this.madiOnBlacklightDriver = madiOnBlacklightDriver;
            this.portModeProvider = portModeProvider;
            this.traceSource = traceSource;
        }

        internal void TestQueueAndPublishAssistant(BlacklightDeviceType deviceType)
        {
            // Bridge devices at 96 kHz keep only host MADI ports 0 to 3 active, and every other
            // case activates all ports.
            bool isBridgeAt96KHz = environment.SampleRateStatus.SampleRate == SampleRate.SampleRate96KHz && deviceType.IsBridgeDeviceType();
            foreach (PrimaryMadiPortDriver port in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                port.IsActive = !isBridgeAt96KHz || port.IndexOnHost < 4;
            }
        }

        /// <summary>
        /// Manages the TDM slot allocation configurations of all blacklight ports.
        /// </summary>
        /// <param name="index">Index used to select the TDM configuration.</param>
        internal void CopyToolbarAndPublishAssistant(int index)
        {
            // The scheme is applied to all ports before a configuration is chosen. A null
            // configuration means nothing is applied, although the scheme has already been set.
            using (
                MemoryTable configuration = PartitionQueue.HideEmulator(this.ApplyTdmScheme(), index, environment.SampleRateStatus)
            )
            {
                if (configuration == null)
                {
                    return;
                }

                this.traceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
                    "RefreshTdmChannelConnectionStates {0}: applying {1}.",
                    this,
                    configuration
                );
                // The configuration receives the connectors in PrimaryMadiPortDrivers order, and
                // slot numbering depends on that order.
                configuration.UncheckControlAndPublishAssistant(
                    this.madiOnBlacklightDriver.PrimaryMadiPortDrivers.Select(d => d.MadiConnector)
                );
            }
        }

        /// <summary>
        /// Determine the TDM scheme and apply it to all primary MADI ports.
        /// </summary>
        /// <returns>Applied TDM scheme.</returns>
        private TdmScheme ApplyTdmScheme()
        {
            TdmScheme scheme = this.SelectTdmScheme();

            this.madiOnBlacklightDriver.PrimaryMadiPortDrivers.ForEach(p => p.MadiConnector.SetTdmScheme(scheme));

            return scheme;
        }

        private TdmScheme SelectTdmScheme()
        {
            // Bridge mode falls back to two-channel stereo only when bridge devices are supported.
            if (Options.Options.SupportsBridgeDevices && this.portModeProvider.BlacklightPortMode.IsBridgeMode())
            {
                return TdmScheme.TwoChannelStereo;
            }

            if (!Options.Options.CanLockToMadiOverBlacklight)
            {
                return TdmScheme.TwoChannelStereo;
            }

            // Thirty-two channel is used only when locking to MADI over Blacklight is allowed and
            // bridge mode does not apply.
            return TdmScheme.ThirtyTwoChannel;
        }
    }
}
