/*
 * Bundles a MADI IO range with an SRC controller and a sample-rate push handler, and serves them
 * through both MADI resource interfaces. The range is built from the given channels, the
 * sample-rate status and the default TdmScheme.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
	public sealed class EditorLoaderDatabaseEditor : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
	{
		private readonly DanteSampleRatePushHandler sampleRatePushHandler;
		private readonly MadiIoRange madiIoRange;
		private readonly IControlsSrc srcController;

		public EditorLoaderDatabaseEditor(int[] channels, SampleRateStatus sampleRateStatus, IControlsSrc srcController, DanteSampleRatePushHandler sampleRatePushHandler)
		{
			this.madiIoRange = new MadiIoRange(channels, sampleRateStatus, default(TdmScheme));
			this.srcController = srcController;
			this.sampleRatePushHandler = sampleRatePushHandler;
		}

		public MadiIoRange MadiIoRange
		{
			get { return madiIoRange; }
		}

		public IControlsSrc SrcController
		{
			get { return srcController; }
		}

		public SampleRateStatus GetDanteSampleRateStatus(int index)
		{
			// Returns the same push handler whatever the index.
			return sampleRatePushHandler;
		}

		public IEnumerable<MadiConnector> GetMadiConnectors(int index)
		{
			// Yields exactly one item: the first connector, or null when the range has none.
			yield return madiIoRange.MadiConnectors.FirstOrDefault();
		}
	}
}
