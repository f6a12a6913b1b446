using PRIRORA.Severity;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Linq;

namespace Blacklight
{
    /// <summary>
    /// Applies the TDM scheme and the TDM slot connections to the primary MADI
    /// ports of a MADI-on-Blacklight driver.
    /// </summary>
    class ComponentManager:DisposableObject
    {
        #region Implementation

        /// <summary>
        /// Activates the primary MADI ports; for the given device type at the
        /// matching sample rate only the first four ports stay active.
        /// </summary>
        /// <param name="deviceType">
        /// The Blacklight device type.
        /// </param>
        internal void FormatIconAndJoinDirectory(BlacklightDeviceType deviceType)
        {
            // The limit applies only at 48 kHz on this one device type; a missing sample rate
            // never equals Rate48000, so all ports stay active.
            var limitPorts = _environment.SampleRateStatus.SampleRate == SampleRate.Rate48000 &&
                deviceType == BlacklightDeviceType.FrostedBlacklight;
            foreach (var p in PortNetDomains.PrimaryMadiPortDrivers)
                p.IsActive = !limitPorts || p.IndexOnHost < 4;
        }

        /// <summary>
        /// Configures the TDM slot connections of the primary MADI ports.
        /// </summary>
        /// <param name="index">
        /// The index used to select the TDM configuration.
        /// </param>
        internal void FormatCommandAndJoinDirectory(int index)
        {
            // The scheme is set on every port before the configuration is chosen, so ports carry
            // the scheme even when no configuration is returned.
            using (var p = OptionsInfo.ProcessIcon(ApplyTdmScheme(), index, _environment.SampleRateStatus))
            {
                // A null configuration leaves the current slot connections untouched.
                if (p == null)
                    return;

                _traceSource.TraceEvent(TraceEventType.Information, 0,
                    "RefreshTdmChannelConnectionStates {0}: applying {1}.", this, p);
                // Ports are handed over in driver order, which the configurations use to assign
                // consecutive slots.
                p.NavigateTeltanexAndJoinDirectory(PortNetDomains.PrimaryMadiPortDrivers.Select(d => d.MadiConnector));
            }
        }
        /// <summary>
        /// Selects the TDM scheme and sets it on every primary MADI port.
        /// </summary>
        /// <returns>
        /// The scheme.
        /// </returns>
        TdmScheme ApplyTdmScheme()
        {
            // Select the port scheme.
            var p = SelectTdmScheme();
            PortNetDomains.PrimaryMadiPortDrivers
                .ForEach(d => d.MadiConnector.SetTdmScheme(p));
            return p;
        }
        /// <summary>
        /// Emits a value indicating what the port bulk IO scheme should be.
        /// </summary>
        /// <returns>
        /// The scheme.
        /// </returns>
        TdmScheme SelectTdmScheme()
        {
            // Bridging mode wins only when the product option supports the bridge; otherwise the
            // port mode is ignored.
            if (Options.Options.SupportsBlacklightBridge &&
                _portMode.BlacklightPortMode == BlacklightPortMode.Bridging)
                return TdmScheme.Bridging;

            // Without MADI-over-Blacklight locking, bridging is used even when the port mode is
            // not bridging.
            if (!Options.Options.CanLockToMadiOverBlacklight)
                return TdmScheme.Bridging;

            return TdmScheme.Tdm32;
        }
        #endregion


        public ComponentManager(IBlacklightEnvironment environment, MadiOnBlacklightDriver madiOnBlacklight,
            IProvidesBlacklightPortMode portMode, SeverityTraceSource traceSource)
        {
            _environment = environment;
            PortNetDomains = madiOnBlacklight;
            _portMode = portMode;
            _traceSource = traceSource;
        }

        readonly IBlacklightEnvironment _environment;
        readonly SeverityTraceSource _traceSource;
        readonly MadiOnBlacklightDriver PortNetDomains;
        readonly IProvidesBlacklightPortMode _portMode;
    }
}
