/*
 * Holds a Component and an IDanteAudioDest side by side, and builds a six-column Tabulator over
 * such pairs. Two columns cast the Component to Domain and show its Address, once passed through
 * domainsTree.Lookup and once as is. The other four read the dest's RxChannel and show its host
 * device, index, name and subscription name.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Class that pairs a Domains.Component with an IDanteAudioDest.
	/// </summary>
	class AssistantDictionary
	{
		private readonly Component component;
		private readonly IDanteAudioDest audioDest;

		public AssistantDictionary(Component component, IDanteAudioDest audioDest)
		{
			this.component = component;
			this.audioDest = audioDest;
		}

		/// <summary>
		/// The column delegates run once per row, so a Component that is not a Domain throws
		/// InvalidCastException when that row is read, not when the table is built.
		/// </summary>
		public static Tabulator<AssistantDictionary> LoadEditor(DomainsManager domainsTree)
		{
			return new Tabulator<AssistantDictionary>(
				new ColumnDefinition<AssistantDictionary>("domain name", e => domainsTree.Lookup(((Domain)e.CopyResource).Address))
				, new ColumnDefinition<AssistantDictionary>("address", e => ((Domain)e.CopyResource).Address)
				, ColumnDefinition<AssistantDictionary>.Build<RxChannel>("device", e => e.CheckPath.RxChannel, c => c.HostDevice, null)
				, ColumnDefinition<AssistantDictionary>.Build<RxChannel>("rx idx", e => e.CheckPath.RxChannel, c => ((SolteRen.Routing.Channel)c).Index, null)
				, ColumnDefinition<AssistantDictionary>.Build<RxChannel>("chan name", e => e.CheckPath.RxChannel, c => ((SolteRen.Routing.Channel)c).Name, null)
				, ColumnDefinition<AssistantDictionary>.Build<RxChannel>("sub", e => e.CheckPath.RxChannel, c => ((SolteRen.Routing.RxChannel)c).SubscriptionName, null)
				);
		}

		public Component CopyResource { get { return this.component; } }
		public IDanteAudioDest CheckPath { get { return this.audioDest; } }
	}
}
