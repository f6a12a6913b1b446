using System.Diagnostics;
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
    /// Contains Blacklight MADI configuration logic.
    /// </summary>
    internal class TemplateToken : DisposableObject
    {
        private const int BridgeModeActivePortCount = 4;

        /// <summary>
        /// Creates a new instance of <see cref="TemplateToken"/>.
        /// </summary>
        /// <param name="environment">The environment providing the sample rate status.</param>
        /// <param name="madiOnBlacklight">The MADI over Blacklight driver.</param>
        /// <param name="modeProvider">Provides the Blacklight port mode.</param>
        /// <param name="traceSource">The trace source to log to.</param>
        public TemplateToken(IBlacklightEnvironment environment, MadiOnBlacklightDriver madiOnBlacklight,
                                IProvidesBlacklightPortMode modeProvider, SeverityTraceSource traceSource)
        {
            _environment = environment;
            _madiOnBlacklight = madiOnBlacklight;
            _modeProvider = modeProvider;
            _traceSource = traceSource;
        }

        /// <summary>
        /// Sets the backup mode on the ports.
        /// </summary>
        /// <param name="localBlacklightDeviceType">The device type of the local BL port.</param>
        internal void DisableXmlFileAndReplaceBuilder(BlacklightDeviceType localBlacklightDeviceType)
        {
            // Bridge mode applies only at 44.1 kHz with a bridge device type; when it holds, only
            // ports below index 4 stay active.
            var bridgeMode = (_environment.SampleRateStatus.SampleRate == SampleRate.SampleRate44_1) && localBlacklightDeviceType.IsBridgeDeviceType();

            foreach (var primaryMadiPortDriver in _madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                primaryMadiPortDriver.IsActive = !bridgeMode || primaryMadiPortDriver.IndexOnHost < BridgeModeActivePortCount;
            }
        }

        /// <summary>
        /// Reconfigures the driver.
        /// </summary>
        /// <param name="traffic">The value passed on when choosing the TDM configuration.</param>
        internal void ToggleFileAndReplaceBuilder(int traffic)
        {
            // The scheme is set on every connector before the configuration is chosen; a null
            // configuration means nothing is applied.
            using (var tdmConfig = EmulatorHelper.ChangeProcess(JoinConfigAndReplaceBuilder(), traffic, _environment.SampleRateStatus))
            {
                if (tdmConfig == null)
                    return;

                _traceSource.TraceEvent(TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", this, tdmConfig);

                tdmConfig.DisconnectImageAndReplaceBuilder(_madiOnBlacklight.PrimaryMadiPortDrivers.Select(madiPort => madiPort.MadiConnector));
            }
        }

        private TdmScheme JoinConfigAndReplaceBuilder()
        {
            var tdmScheme = AttachFunctionAndReplaceBuilder();

            _madiOnBlacklight.PrimaryMadiPortDrivers.ForEach(primaryPort => primaryPort.MadiConnector.SetTdmScheme(tdmScheme));

            return tdmScheme;
        }

        /// <summary>
        /// The configuration to use for the ports.
        /// </summary>
        /// <returns>The TDM scheme for the ports.</returns>
        private TdmScheme AttachFunctionAndReplaceBuilder()
        {
            // Bridge mode forces conversion, and so does the lack of MADI-over-Blacklight locking;
            // Native needs neither.
            if (Options.Options.SupportsBridgeDevices && _modeProvider.BlacklightPortMode.IsBridgeMode())
                return TdmScheme.Conversion;

            // TDM to MADI conversion mode - make blacklight look more like a MADI card
            if (!Options.Options.CanLockToMadiOverBlacklight)
                return TdmScheme.Conversion;

            return TdmScheme.Native;
        }

        private readonly IBlacklightEnvironment _environment;
        private readonly SeverityTraceSource _traceSource;
        private readonly MadiOnBlacklightDriver _madiOnBlacklight;
        private readonly IProvidesBlacklightPortMode _modeProvider;
    }
}
