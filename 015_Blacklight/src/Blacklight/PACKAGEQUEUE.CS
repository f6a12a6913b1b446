namespace Blacklight
{
#region USING_DIRECTIVES

using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;

#endregion

    /// <summary>
    ///     Describes the technical characteristics of a Blacklight port with no Network IO Device attached.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PackageQueue : IHandlesBlacklightDeviceType
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets the handled device type.
        /// </summary>
        /// <value>
        /// The handled device type.
        /// </value>
        public BlacklightDeviceType HandledDeviceType
        {
            get
            {
                return BlacklightDeviceType.NoDevice;
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Handles the configuration on port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port driver.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            
        }

        /// <summary>
        /// Handles the detection on port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port driver.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            MadiOnBlacklightDriver madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            foreach (SecondaryMadiPortDriver secondaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
            {
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }

            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Automatic, false, false);
                primaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
            }
        }
        #endregion
    }
}
