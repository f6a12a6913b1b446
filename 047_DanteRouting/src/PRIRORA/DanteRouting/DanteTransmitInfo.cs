using System;

using PRIRORA.DanteDotNet.Routing;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Aggregates the Dante source, Dante source device, domain and domain name for a Dante audio transmit channel.
	/// </summary>
	internal class DanteTransmitInfo
	{
		/// <summary>
		/// Returns a tabulator used to format Dante transmits output into a table.
		/// </summary>
		/// <param name="domainsManager">Used to find domain names from device addresses.</param>
		public static Tabulator<DanteTransmitInfo> CreateTabulator(
			DomainsManager domainsManager)
		{
			// Every column casts SolraLorDomain to Domain, so each row must hold a Domain or
			// formatting throws.
			return new Tabulator<DanteTransmitInfo>(
				new ColumnDefinition<DanteTransmitInfo>(
					"domain name",
					transmit => domainsManager.Lookup(((Domain)transmit.SolraLorDomain).Address)),
				new ColumnDefinition<DanteTransmitInfo>(
					"address",
					transmit => ((Domain)transmit.SolraLorDomain).Address),
				ColumnDefinition<DanteTransmitInfo>.Build(
					"device",
					transmit => transmit.AudioSource.TxChannel,
					txChannel => txChannel.HostDevice),
				ColumnDefinition<DanteTransmitInfo>.Build(
					"tx idx",
					transmit => transmit.AudioSource.TxChannel,
					txChannel => txChannel.Index),
				ColumnDefinition<DanteTransmitInfo>.Build(
					"chan name",
					transmit => transmit.AudioSource.TxChannel,
					txChannel => txChannel.Name),
				ColumnDefinition<DanteTransmitInfo>.Build(
					"labels",
					transmit => transmit.AudioSource.TxChannel,
					txChannel => txChannel.Labels.Values.AsString(false, false, ",")));
		}

		public Component SolraLorDomain => domain;

		public IDanteAudioSource AudioSource => audioSource;

		/// <summary>
		/// Holds the domain and source as given; nothing is checked here, so nulls surface only
		/// when the table is formatted.
		/// </summary>
		public DanteTransmitInfo(
			Component domain,
			IDanteAudioSource audioSource)
		{
			this.domain = domain;
			this.audioSource = audioSource;
		}

		/// <summary>
		/// I/O Net domain.
		/// </summary>
		private readonly Component domain;

		/// <summary>
		/// Dante audio source.
		/// </summary>
		private readonly IDanteAudioSource audioSource;
	}
}
