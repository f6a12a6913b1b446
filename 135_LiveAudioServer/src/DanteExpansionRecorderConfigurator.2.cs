using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using System.Linq;

namespace LiveAudioServer
{
	/// <summary>
	/// Configures the recorder to communicate at the MADI port object level rather than lower network levels
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteExpansionRecorderConfigurator
	{
		/// <summary>
		/// The managed driver
		/// </summary>
		private readonly DanteExpansionMadiDriver managedDriver;

		/// <summary>
		/// The recorder configuration
		/// </summary>
		private readonly DanteExpansionRecorderConfiguration
			recorderConfiguration;

		/// <summary>
		/// Initializes a new instance of the <see cref="DanteExpansionRecorderConfigurator"/> class.
		/// </summary>
		/// <param name="managedDriver">The managed driver.  This provides a hihg level abstration of the Dante expansion card.</param>
		/// <param name="recorderConfiguration">The recorder configuration</param>
		[ImportingConstructor]
		private DanteExpansionRecorderConfigurator
			(DanteExpansionMadiDriver managedDriver,
				DanteExpansionRecorderConfiguration recorderConfiguration)
		{
			this.managedDriver=managedDriver;
			this.recorderConfiguration=recorderConfiguration;
		}

		public void ConfigureRecorder()
		{
			// First() throws on an empty port list; the driver is expected to expose at least one
			// port.
			var firstPortDriver=((MadiPortRangeDriver)managedDriver).MadiPorts.First();
			// The as-cast yields null if the first port is not a MainDspCorePrimaryMadiPortDriver,
			// and the next line dereferences it without a check.
			var mainPortDriver=firstPortDriver as MainDspCorePrimaryMadiPortDriver;
			recorderConfiguration.ConfigureDanteRecorder(mainPortDriver.MadiPortNetDomains);
		}
	}
}
