using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.Bridge
{
    /// <summary>
    /// Abstract class for handling blacklight device configuration types for Xlight Bridge and Blacklight Bridge.
    /// </summary>
    public abstract class BridgeBlacklightDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        #region Properties

        /// <summary>
        /// Gets the label applied to the primary MADI ports on Blacklight when the dual domain device is configured.
        /// </summary>
        public abstract string MadiPortLabel { get; }

        /// <summary> Gets the device type handled by this object. </summary>
        public abstract BlacklightDeviceType HandledDeviceType { get; }

        #endregion

        /// <summary>
        /// Constructs a new instance of a <see cref="BridgeBlacklightDeviceTypeHandler"/>
        /// </summary>
        protected BridgeBlacklightDeviceTypeHandler()
        {
        }

        /// <summary>
        /// Handles configuration when the Blacklight port is forced to
        /// the Bridge device type.
        /// </summary>
        /// <param name="blacklightPortDriver">The port being configured</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Runs for every port that is set to this device type, so the steps below must be safe
            // to repeat.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as {1}.", blacklightPortDriver, this.HandledDeviceType);

            // Grab the madi port collection
            var myMadiPorts = blacklightPortDriver.MadiOnBlacklight;

            // Fitted states are refreshed before the loop so the configuration uses current port
            // presence.
            myMadiPorts.RefreshAllMadiPortIsFittedStates();

            foreach (var port in myMadiPorts.PrimaryMadiPortDrivers)
            {
                ConfigureMadiPort(blacklightPortDriver, port);
            }

            // Secondary MADI ports are switched off because redundancy is removed from the primary
            // ports.
            foreach (var secondaryMadiPort in myMadiPorts.SecondaryMadiPorts)
            {
                secondaryMadiPort.IsActive = false;
            }
        }

        /// <summary>
        /// Does nothing for Bridge devices.
        /// </summary>
        /// <param name="blacklightPortDriver">The port on which the device was detected</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        /// <summary>
        /// Adds the Bridge configuration to the suppllied primary madi port and turns off its redundancy.
        /// </summary>
        /// <param name="blacklightPortDriver">Supllies the Blacklight port</param>
        /// <param name="madiPortDriver">Supllies the primary madi port</param>
        void ConfigureMadiPort(BlacklightPortDriver blacklightPortDriver, PrimaryMadiPortDriver madiPortDriver)
        {
            // Both drivers are needed: one for tracing and one for the settings.
            PriroraAssert.Assert(blacklightPortDriver != null);
            PriroraAssert.Assert(madiPortDriver != null);

            // No redundancy.
            madiPortDriver.ConfigureRedundancy(RedundancyScheme.None, true);

            // The label comes from the concrete handler, so each bridge type marks its ports
            // differently.
            madiPortDriver.LabelWithinHost = MadiPortLabel;
            // The redundancy is read back after the change so the trace shows the state the driver
            // actually took.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}.", madiPortDriver, madiPortDriver.Redundancy);
        }
    }
}
