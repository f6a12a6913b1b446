/*
 * Bundles the MADI channel index tables and sample rate status into one MadiIoRange. It hands that
 * range, the SRC controller and the Dante sample rate handler to consumers of the Dante expansion
 * and dual-domain MADI resource interfaces. All three are fixed at construction.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.AudioEngineLib;

namespace LiveAudioServer
{
	public sealed class DriveScopeActivityQueue : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
	{
		private readonly DanteSampleRatePushHandler _sampleRateController;
		private readonly MadiIoRange _madiPortNumberRange;
		private readonly PRIRORA.IODevice.IControlsSrc _srcController;

		public DriveScopeActivityQueue(int[] pri2MadiChannelIndex, int[] sec2MadiChannelIndex, int[] internalMadiChannelIndex, PRIRORA.IODevice.SampleRateStatus sampleRateStatus, PRIRORA.IODevice.IControlsSrc srcController, DanteSampleRatePushHandler sampleRateController)
		{
			this._madiPortNumberRange = new MadiIoRange(pri2MadiChannelIndex, sec2MadiChannelIndex, internalMadiChannelIndex, sampleRateStatus);
			this._srcController = srcController;
			this._sampleRateController = sampleRateController;
		}


		public MadiIoRange MadiIoRange
		{
			get { return this._madiPortNumberRange; }
		}

		public PRIRORA.IODevice.IControlsSrc SrcController
		{
			get { return this._srcController; }
		}

		public PRIRORA.IODevice.SampleRateStatus GetDanteSampleRateStatus(int index)
		{
			// The index is not read; every index returns the same sample rate handler.
			return this._sampleRateController;
		}

		public IEnumerable<MadiConnector> GetMadiConnectors(int index)
		{
			// Yields exactly one item: the first connector of the range, or the default value when
			// the range has none.
			yield return this.MadiIoRange.MadiConnectors.FirstOrDefault();
		}
	}
}
