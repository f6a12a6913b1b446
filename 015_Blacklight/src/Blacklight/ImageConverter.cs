/*
 * Sets the TDM scheme on each primary MADI connector of a MADI-on-Blacklight driver, asks
 * DeviceResolver for the matching configuration, and applies it to those connectors. The scheme
 * comes from the options and the Blacklight port mode. The configuration also depends on the
 * caller's argument and the environment's sample-rate status. ClosePackageAndSaveStream separately
 * switches primary MADI port drivers on or off based on sample rate and device type.
 */
#region Using Directives

using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using Options;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    /// <summary>
    /// Acts as a bridge between the Blacklight and MADI subsystems.
    /// Responsible for creating, configuring and wiring up the 
    /// connections to and from the MADI ports via the TDM backplane.
    /// </summary>
    internal class ImageConverter : DisposableObject
    {
        private readonly IBlacklightEnvironment _blacklightEnvironment;
        private readonly SeverityTraceSource _traceSource;
        private readonly IProvidesBlacklightPortMode _providesBlacklightPortMode;
        private readonly MadiOnBlacklightDriver _madiOnBlacklightDriver;

        public ImageConverter(
            [NotNull] IBlacklightEnvironment blacklightEnvironment,
            [NotNull] MadiOnBlacklightDriver madiOnBlacklightDriver,
            [NotNull] IProvidesBlacklightPortMode providesBlacklightPortMode,
            [NotNull] SeverityTraceSource hostPlatformMachine)
        {
            _blacklightEnvironment = blacklightEnvironment;
            _madiOnBlacklightDriver = madiOnBlacklightDriver;
            _providesBlacklightPortMode = providesBlacklightPortMode;
            _traceSource = hostPlatformMachine;
        }

        /// <summary>
        /// At 64 kHz with a bridge device type only the first four
        /// primary MADI ports stay active; otherwise all of them are active.
        /// </summary>
        internal void ClosePackageAndSaveStream(BlacklightDeviceType blacklightDeviceType)
        {
            var forbidsMadiPorts = _blacklightEnvironment.SampleRateStatus.SampleRate ==
                                   SampleRate.Prirora64kHz &&
                                   blacklightDeviceType.IsBridgeDeviceType();

            // Every driver's flag is reassigned on each call, so ports turned off at 64 kHz become
            // active again when the rate or device type changes and this runs again.
            foreach (var primaryMadiPortDriver in _madiOnBlacklightDriver.PrimaryMadiPortDrivers)
                primaryMadiPortDriver.IsActive = !forbidsMadiPorts || primaryMadiPortDriver.IndexOnHost < 4;
        }

        internal void ViewPathAndSaveStream(int _)
        {
            // The scheme is pushed to the connectors before the configuration is resolved, so they
            // keep it even when no configuration comes back.
            var tdmScheme = EditReferenceAndSaveStream();
            using (var tdmConfigurations = DeviceResolver.TogglePlugin(tdmScheme, _, _blacklightEnvironment.SampleRateStatus))
            {
                // A null result leaves every TDM slot connection as it was.
                if (tdmConfigurations == null)
                    return;

                // The configuration is written through its ToString, which for DatabaseToken
                // reports channel count, start slot and connected port count.
                _traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", this, tdmConfigurations);

                tdmConfigurations.BatchBuildMenuItemAndSaveStream(_madiOnBlacklightDriver.PrimaryMadiPortDrivers.Select(madiPortDriver => madiPortDriver.MadiConnector));
            }
        }

        private TdmScheme EditReferenceAndSaveStream()
        {
            var serviceToken = DisposeToolboxAndSaveStream();

            _madiOnBlacklightDriver.PrimaryMadiPortDrivers.ForEach(primaryMadiPortDriver =>
                primaryMadiPortDriver.MadiConnector.SetTdmScheme(serviceToken));

            return serviceToken;
        }

        private TdmScheme DisposeToolboxAndSaveStream()
        {
            // DspBridge is chosen when port modes are supported and the port is in bridge mode, or
            // when locking to MADI over Blacklight is unavailable. Only the remaining case gives
            // BlacklightLocked.
            if (Options.Options.SupportsBlacklightPortModes
                && _providesBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
                return TdmScheme.DspBridge;

            if (!Options.Options.CanLockToMadiOverBlacklight)
                return TdmScheme.DspBridge;

            return TdmScheme.BlacklightLocked;
        }
    }
}
