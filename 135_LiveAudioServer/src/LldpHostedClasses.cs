using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// Provides the MADI resources of the Dante expansion.
	/// </summary>
	public sealed class AssistantSiteDirectoryManager : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
	{
		/// <summary>
		/// Initialize a new instance of the <see cref="AssistantSiteDirectoryManager"/> class.
		/// </summary>
		/// <param name="inverseAddresses">Addresses passed to the <see cref="MadiIoRange"/>.</param>
		/// <param name="inverseNameIds">Name ids passed to the <see cref="MadiIoRange"/>.</param>
		/// <param name="indexes">Indexes of the MADI connectors.</param>
		/// <param name="sampleRateStatus">Sample rate status passed to the <see cref="MadiIoRange"/>.</param>
		/// <param name="srcController"><see cref="SrcController"/>.</param>
		/// <param name="danteSampleRateStatus">The fixed <see cref="SampleRateStatus"/> that will be returned by <see cref="GetDanteSampleRateStatus"/>.</param>
		public AssistantSiteDirectoryManager(int[] inverseAddresses,
		                                     int[] inverseNameIds,
		                                     int[] indexes,
		                                     SampleRateStatus sampleRateStatus,
		                                     IControlsSrc srcController,
		                                     DanteSampleRatePushHandler danteSampleRateStatus)
		{
			// The TDM scheme is left at its default value; only the addresses, name ids, connector
			// indexes and sample rate status come from the caller.
			this.madiIoRange = new MadiIoRange(inverseAddresses, inverseNameIds, indexes, sampleRateStatus, default(TdmScheme));
			this.srcController = srcController;
			this.danteSampleRateStatus = danteSampleRateStatus;
		}

		/// <inheritdoc/>
		public MadiIoRange MadiIoRange
		{
			get { return madiIoRange; }
		}

		/// <inheritdoc/>
		public IControlsSrc SrcController
		{
			get { return srcController; }
		}

		/// <inheritdoc/>
		public SampleRateStatus GetDanteSampleRateStatus(int index)
		{
			// The index is ignored, so every caller gets the same status object that was passed to
			// the constructor.
			return this.danteSampleRateStatus;
		}

		/// <inheritdoc/>
		public IEnumerable<MadiConnector> GetMadiConnectors(int index)
		{
			// Yields exactly one item whatever the index: the first connector of the range, or
			// null when the range has no connectors.
			yield return
				MadiIoRange.MadiConnectors.FirstOrDefault();
		}

		// Fields
		private readonly DanteSampleRatePushHandler danteSampleRateStatus;
		private readonly MadiIoRange madiIoRange;
		private readonly IControlsSrc srcController;
	}

	/// <summary>
	/// Singleton which provides the Virtual Tie Lines address.
	/// </summary>
	[Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ToolboxProviderDirectoryManager : IProvidesDanteVirtualTieLinesAddress
	{
		/// <summary>
		/// Private constructor, so MEF builds the single shared instance; the local host must
		/// already be available when it is composed.
		/// </summary>
		private ToolboxProviderDirectoryManager()
		{
			Domain localHost = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;
			// Keeps the host id of the local host and pairs it with the fixed value 22.
			danteVirtualTieLinesAddress = new Address(localHost.Address.HostID, 22);
		}

		/// <inheritdoc/>
		public Address DanteVirtualTieLinesAddress
		{
			get { return danteVirtualTieLinesAddress; }
		}

		// Fields
		private readonly Address danteVirtualTieLinesAddress;
	}
}
