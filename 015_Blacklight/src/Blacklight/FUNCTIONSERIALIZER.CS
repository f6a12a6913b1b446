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
    ///     Describes the technical characteristics of a Blacklight Network IO Device type that has a single MADI port.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class FunctionSerializer : IHandlesBlacklightDeviceType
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
                return BlacklightDeviceType.SingleMadiPortDevice;
            }
        }

        #endregion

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
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);

            MadiOnBlacklightDriver madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            foreach (SecondaryMadiPortDriver secondaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
            {
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }

            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Automatic, false, null);
                primaryMadiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
            }
        }
    }
}
