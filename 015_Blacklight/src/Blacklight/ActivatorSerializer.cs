/*
 * Handles the standalone-fitted Blacklight device type by setting up the MADI ports behind a
 * Blacklight port driver. The configuration and detection entry points each log an Information
 * message and then run the same private routine. Both paths therefore leave the ports in the same
 * state: secondary ports switched off, primary ports switched on without redundancy, and MADI I/O
 * then made unavailable.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    #region ActivatorSerializer

    /// <summary>
    /// The Shared creation policy makes MEF hand out one instance of this handler per container.
    /// The export lets it be found under IHandlesBlacklightDeviceType alongside the other
    /// device-type handlers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class ActivatorSerializer : IHandlesBlacklightDeviceType
    {
        #region Public ActivatorSerializer API

        /// <summary>
        /// The blacklight device type that is handled.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType { get { return BlacklightDeviceType.StandaloneDeviceFitted; } }

        /// <summary>
        /// The label to appear on the PC MADI port. Only parameter-based devices support this.
        /// </summary>
        public string MadiPortLabel { get { return string.Empty; } }

        /// <summary>
        /// Configuration handler for this device type.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);

            ConfigureMadiPorts(blacklightPortDriver);
        }

        /// <summary>
        /// Detection handler for this device type.
        /// </summary>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);

            ConfigureMadiPorts(blacklightPortDriver);
        }

        #endregion


        #region Private Impementation

        /// <summary>
        /// Order matters here. Fitted states are refreshed before either collection is walked, and
        /// secondaries are deactivated before primaries are activated. MakeIoUnavailable runs only
        /// after every port has been set, and each port's resulting Redundancy is traced at Verbose
        /// level.
        /// </summary>
        private void ConfigureMadiPorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            MadiOnBlacklightDriver madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            foreach (SecondaryMadiPortDriver secondaryMadiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts)
            {
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }
            foreach (PrimaryMadiPortDriver primaryMadiPortDrivers in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                // Uses the single-argument ConfigureRedundancy overload, whereas the other
                // handlers pass two explicit flags.
                primaryMadiPortDrivers.ConfigureRedundancy(RedundancyScheme.RedundancyNotSupported);
                primaryMadiPortDrivers.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDrivers, primaryMadiPortDrivers.Redundancy);
            }

            madiOnBlacklightDriver.MakeIoUnavailable();
        }

        #endregion
    }

    #endregion
}
