/*
 * Configures the Dante recorder with the net domains of the MADI driver's first port.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class StreamSetDatabaseEditor
	{
		private readonly DanteExpansionMadiDriver madiDriver;
		private readonly DanteExpansionRecorderConfiguration recorderConfiguration;

		[ImportingConstructor]
		private StreamSetDatabaseEditor(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
		{
			this.madiDriver = madiDriver;
			this.recorderConfiguration = recorderConfiguration;
		}

		public void EnableQueue()
		{
			// The first port must be a MainDspCorePrimaryMadiPortDriver, and First throws if the
			// driver has no ports.
			var port = madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
			recorderConfiguration.ConfigureDanteRecorder(port.MadiPortNetDomains);
		}
	}
}
