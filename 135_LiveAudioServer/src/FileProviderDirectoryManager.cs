/*
 * Passes the net domains of the Dante expansion MADI driver's first port to the recorder
 * configuration when ConnectToolbox is called.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;

namespace LiveAudioServer
{
	/// <summary>
	/// Configures the Dante recorder with the net domains of the primary MADI port.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class FileProviderDirectoryManager
	{
		[ImportingConstructor]
		private FileProviderDirectoryManager(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
		{
			this.madiDriver        = madiDriver;
			this.recorderConfiguration = recorderConfiguration;
		}

		public void ConnectToolbox()
		{
			// The first port must exist and be a MainDspCorePrimaryMadiPortDriver: First throws on
			// an empty sequence, and a port of another type leaves this variable null.
			MainDspCorePrimaryMadiPortDriver primaryMadiPortDriver =
				madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;

			recorderConfiguration.ConfigureDanteRecorder(primaryMadiPortDriver.MadiPortNetDomains);
		}

		// Fields
		private readonly DanteExpansionMadiDriver madiDriver;

		private readonly DanteExpansionRecorderConfiguration
			recorderConfiguration;
	}
}
