using PRIRORA.BulkIO.Connections;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.UtilsLib.Severity;


namespace BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Defines the source of the bridged device's connection resources.
    /// </summary>
    internal sealed class BlacklightIIBridgeTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="BlacklightIIBridgeTdmChannelCountReporter" /> class.
        /// </summary>
        /// <param name="maxMadiInterfaces">Maximum number of MADI interfaces.</param>
        /// <param name="madiResourceProvider">MADI resource provider.</param>
        internal BlacklightIIBridgeTdmChannelCountReporter( int maxMadiInterfaces , IProvidesBlacklightBridgeMadiResources madiResourceProvider )
			: base( maxMadiInterfaces , madiResourceProvider )
		{
			// Called in the constructor so the count is already set once construction finishes.
			RefreshMaximumAccessibleTdmChannels();
		}

		protected override void RefreshMaximumAccessibleTdmChannels()
		{
			// Fixed at 256 whatever the MADI interface count or resources passed to the
			// constructor.
			MaximumAccessibleTdmChannels = 256;
		}
	}
}
