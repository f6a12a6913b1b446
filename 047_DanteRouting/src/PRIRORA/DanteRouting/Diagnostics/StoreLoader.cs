/*
 * Gives the diagnostics tables one row type per direction: StoreLoader pairs a domain component
 * with a Dante audio dest, and ViewContext pairs one with a Dante audio source. Each class's
 * AttachConnection builds a Tabulator. Its columns read the domain name and address from the
 * component, then the device, index and channel name from the channel. The last column is the
 * subscription for rx channels or the labels for tx channels. The column lambdas cast
 * DeployControl to Domain, so rows must be built with a Domain as the component.
 */
using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.Diagnostics
{
	internal class StoreLoader
	{

		#region Construction

		public StoreLoader(Component deployControl, IDanteAudioDest publishGroup)
		{
			this.deployControl = deployControl;
			this.publishGroup = publishGroup;
		}

		/// <summary>
		/// The returned tabulator captures domainsManager, and the domain name column looks the
		/// row's address up each time that column is evaluated, not when the tabulator is built.
		/// </summary>
		public static Tabulator<StoreLoader> AttachConnection(DomainsManager domainsManager)
		{
			return new Tabulator<StoreLoader>(
				// Infrastructure:
				new ColumnDefinition<StoreLoader>("domain name", info => domainsManager.Lookup(((Domain)info.DeployControl).Address)),
				new ColumnDefinition<StoreLoader>("address", info => ((Domain)info.DeployControl).Address),

				// Device column group header
				ColumnDefinition<StoreLoader>.Build<RxChannel>("device", info => info.PublishGroup.RxChannel,
					channel => channel.HostDevice, null),

				// Index column group header
				ColumnDefinition<StoreLoader>.Build<RxChannel>("rx idx", info => info.PublishGroup.RxChannel,
					channel => channel.Index, null),

				// Channel name column group header
				ColumnDefinition<StoreLoader>.Build<RxChannel>("chan name", info => info.PublishGroup.RxChannel,
					channel => channel.Name, null),

				// Subscription column group header:
				ColumnDefinition<StoreLoader>.Build<RxChannel>("sub", info => info.PublishGroup.RxChannel,
					channel => channel.SubscriptionName, null)
				);
		}

		#endregion

		#region Properties

		public Component DeployControl => deployControl;

		public IDanteAudioDest PublishGroup => publishGroup;

		#endregion

		#region Private fields and constants

		/// <summary>
		/// Both fields are set only by the constructor and never reassigned, so a row always
		/// reports the component and dest it was created with.
		/// </summary>
		private readonly Component deployControl;
		private readonly IDanteAudioDest publishGroup;

		#endregion
	}

	internal class ViewContext
	{

		#region Construction

		public ViewContext(Component deployControl, IDanteAudioSource publishGroup)
		{
			this.deployControl = deployControl;
			this.publishGroup = publishGroup;
		}

		/// <summary>
		/// Mirrors StoreLoader.AttachConnection but reads the source's TxChannel; the labels column
		/// joins the channel's label values into one string through AsString.
		/// </summary>
		public static Tabulator<ViewContext> AttachConnection(DomainsManager domainsManager)
		{
			return new Tabulator<ViewContext>(
				// Infrastructure:
				new ColumnDefinition<ViewContext>("domain name", info => domainsManager.Lookup(((Domain)info.DeployControl).Address)),
				new ColumnDefinition<ViewContext>("address", info => ((Domain)info.DeployControl).Address),

				// Device column group header
				ColumnDefinition<ViewContext>.Build<TxChannel>("device", info => info.PublishGroup.TxChannel,
					channel => channel.HostDevice, null),

				// Index column group header
				ColumnDefinition<ViewContext>.Build<TxChannel>("tx idx", info => info.PublishGroup.TxChannel,
					channel => channel.Index, null),

				// Channel name column group header
				ColumnDefinition<ViewContext>.Build<TxChannel>("chan name", info => info.PublishGroup.TxChannel,
					channel => channel.Name, null),

				// Labels column group header:
				ColumnDefinition<ViewContext>.Build<TxChannel>("labels", info => info.PublishGroup.TxChannel,
					channel => channel.Labels.Values.AsString(false, false), null)
				);
		}

		#endregion

		#region Properties

		public Component DeployControl => deployControl;

		public IDanteAudioSource PublishGroup => publishGroup;

		#endregion

		#region Private fields and constants

		private readonly Component deployControl;
		private readonly IDanteAudioSource publishGroup;

		#endregion
	}
}
