using System.Diagnostics;
using System.Linq;

using Blacklight;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Helper for managing necessary changes in MADI connections when different BlacklightDeviceTypes are
    /// fitted.
    /// 
    /// <para>When there is a Bridge fitted, and / or in the BroadcastEnabled network type, the
    /// full complement of MADI ports are NOT fitted.</para>
    /// </summary>
    internal class BlacklightMadiConnectionManager : DisposableObject
    {
        /// <summary>
        /// Create a new instance of the BlacklightMadiConnectionManager for the Blacklight port driver.
        /// </summary>
        /// <param name="mixerEnv">Provides access to BL environment.</param>
        /// <param name="madiPorts">Madi Port to monitor.</param>
        /// <param name="portModeStateProvider">Provides BlacklightPort mode.</param>
        /// <param name="logger">Where to send log messages.</param>
        internal BlacklightMadiConnectionManager(IBlacklightEnvironment mixerEnv, MadiOnBlacklightDriver madiPorts,
            IProvidesBlacklightPortMode portModeStateProvider, SeverityTraceSource logger)
        {
            m_MixerEnvironment = mixerEnv;
            m_MadiPorts = madiPorts;
            m_BlacklightPortStateProvider = portModeStateProvider;
            m_Logger = logger;
        }

        /// <summary>
        /// Change the active state of the MADI ports as is appropriate
        /// for the Blacklight detected device type and sample rate.
        /// </summary>
        /// <param name="detectedDeviceType">Blacklight port device type (detected)</param>
        internal void SetActiveMadiPorts(BlacklightDeviceType detectedDeviceType)
        {
            // A Bridge at this sample rate uses just the first 4 MADI ports, so the others are disabled.
            bool isBridgeAtLimitedRate = m_MixerEnvironment.SampleRateStatus.SampleRate == SampleRate.Rate48000 &&
                detectedDeviceType.IsBridgeDeviceType();

            foreach (var madiPort in m_MadiPorts.PrimaryMadiPortDrivers) {
                // Host indexes 0 to 3 stay active; every other port is active unless a Bridge runs
                // at 48 kHz.
                madiPort.IsActive = !isBridgeAtLimitedRate || madiPort.IndexOnHost < 4;
            }
        }

        #region Private Tdm handling functions

        /// <summary>
        /// Apply the TDM scheme to the MADI connectors and connect them to the TDM slots
        /// of the Blacklight connection.
        /// </summary>
        /// <param name="audioChannelCount">Audio channel count passed on to the TDM configuration.</param>
        internal void RefreshTdmChannelConnectionStates(int audioChannelCount)
        {
            // The scheme is set on all connectors before the TDM configuration is built, so
            // connections are made under the new scheme; a null result means no configuration
            // applies and connections are left unchanged.
            using (var tdmConfiguration = TdmConfigurationFactory.GetTdmConfiguration(ApplyTdmSchemeToMadiPorts(), audioChannelCount, m_MixerEnvironment.SampleRateStatus)) {
                if (tdmConfiguration == null) {
                    return;
                }

                m_Logger.TraceEvent(TraceEventType.Information, 0,
                    "RefreshTdmChannelConnectionStates {0}: applying {1}.", this, tdmConfiguration);

                // Every primary MADI connector is passed so that unused ones are disconnected.
                tdmConfiguration.ConfigureMadiConnectors(m_MadiPorts.PrimaryMadiPortDrivers.Select(n => n.MadiConnector));
            }
        }

        /// <summary>
        /// Determine the TDM scheme and apply it to every MADI connector.
        /// </summary>
        /// <returns>The TDM scheme applied.</returns>
        TdmScheme ApplyTdmSchemeToMadiPorts()
        {
            TdmScheme tdmScheme = SelectTdmScheme();

            // The same scheme is set on every primary MADI connector.
            m_MadiPorts.PrimaryMadiPortDrivers.ForEach(n => n.MadiConnector.SetTdmScheme(tdmScheme));

            return tdmScheme;
        }

        TdmScheme SelectTdmScheme()
        {
            // Normally the TDM scheme for MADI ports is not changed, however in the special case of a
            // legacy BL with a bridge the connections for the bridge devices must be in single rate.
            if (Options.Options.SupportsBlacklightPortModes && m_BlacklightPortStateProvider.BlacklightPortMode.IsBridgeMode()) {
                return TdmScheme.Block;
            }

            // License and legacy console consoles are forced to the Block scheme.
            if (!Options.Options.CanLockToMadiOverBlacklight) {
                return TdmScheme.Block;
            }

            // InterleavedPorts is used only when neither Block condition holds.
            return TdmScheme.InterleavedPorts;
        }

        #endregion

        readonly IBlacklightEnvironment m_MixerEnvironment;
        readonly MadiOnBlacklightDriver m_MadiPorts;
        readonly IProvidesBlacklightPortMode m_BlacklightPortStateProvider;
        readonly SeverityTraceSource m_Logger;
    }
}
