namespace Blacklight
{
#region USING_DIRECTIVES

using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;

#endregion

    /// <summary>
    ///     Describes the technical characteristics of a Blacklight Network IO Device type that has twin MADI ports.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class CommandCollection : IHandlesBlacklightDeviceType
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
                return BlacklightDeviceType.TwinMadiPortDevice;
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
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
            MadiOnBlacklightDriver madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            foreach (var madiPortDriver in madiOnBlacklight.MadiPorts)
            {
                madiPortDriver.ConfigureRedundancy(RedundancyScheme.Manual, true, true);
                madiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, 
                    "{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
            }
        }

        #endregion
    }
}
