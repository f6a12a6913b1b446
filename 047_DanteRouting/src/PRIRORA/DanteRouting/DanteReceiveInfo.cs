using PRIRORA.DanteDotNet.Routing;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Aggregates the Dante destination, Dante destination device, domain and domain name for a Dante audio receive channel.
	/// </summary>
	internal class DanteReceiveInfo
	{
		/// <summary>
		/// Returns a tabulator used to format Dante receives output into a table.
		/// </summary>
		/// <param name="domainsManager">Used to find domain names from device addresses.</param>
		public static Tabulator<DanteReceiveInfo> CreateTabulator(
			DomainsManager domainsManager)
		{
			// Every column casts SolraLorDomain to Domain, so each row must hold a Domain or
			// formatting throws.
			return new Tabulator<DanteReceiveInfo>(
				new ColumnDefinition<DanteReceiveInfo>(
					"domain name",
					receive => domainsManager.Lookup(((Domain)receive.SolraLorDomain).Address)),
				new ColumnDefinition<DanteReceiveInfo>(
					"address",
					receive => ((Domain)receive.SolraLorDomain).Address),
				ColumnDefinition<DanteReceiveInfo>.Build(
					"device",
					receive => receive.AudioDest.RxChannel,
					rxChannel => rxChannel.HostDevice),
				ColumnDefinition<DanteReceiveInfo>.Build(
					"rx idx",
					receive => receive.AudioDest.RxChannel,
					rxChannel => rxChannel.Index),
				ColumnDefinition<DanteReceiveInfo>.Build(
					"chan name",
					receive => receive.AudioDest.RxChannel,
					rxChannel => rxChannel.Name),
				ColumnDefinition<DanteReceiveInfo>.Build(
					"sub",
					receive => receive.AudioDest.RxChannel,
					rxChannel => rxChannel.SubscriptionName));
		}

		public Component SolraLorDomain => domain;

		public IDanteAudioDest AudioDest => audioDest;

		/// <summary>
		/// Holds the domain and dest as given; nothing is checked here, so nulls surface only when
		/// the table is formatted.
		/// </summary>
		public DanteReceiveInfo(
			Component domain,
			IDanteAudioDest audioDest)
		{
			this.domain = domain;
			this.audioDest = audioDest;
		}

		/// <summary>
		/// I/O Net domain.
		/// </summary>
		private readonly Component domain;

		/// <summary>
		/// Dante audio destination.
		/// </summary>
		private readonly IDanteAudioDest audioDest;
	}
}
