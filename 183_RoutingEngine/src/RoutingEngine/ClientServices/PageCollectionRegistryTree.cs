/*
 * Query session whose queries carry grouping and filter settings: group names, addressing scope,
 * the context's layer filter and tag filters.
 */
using System.Linq;

using PRIRORA.SolraLor.Domains;

namespace RoutingEngine.ClientServices
{
	public sealed class PageCollectionRegistryTree : AssistantHelperRegistryTree
	{
		private readonly DomainListRegistryTree groupSource;

		internal PageCollectionRegistryTree (DirectoryEventArgsRegistryTree context, ConnectionSiteRegistryTree domains, DomainListRegistryTree groups) : base (context, domains)
		{
			this.groupSource = groups;
		}

		protected override AssistantEditorRegistryTree RemoveResourceAndTestStream (DomainInvokerRegistryTree domains)
		{
			DirectoryEventArgsRegistryTree localContext = this.Context;
			// With no context every subject's query is null, so a rebuild leaves no current query.
			if (localContext == null)
			{
				return null;
			}

			// Settings are read each time a query is built, so changes to GroupingMode,
			// AddressingScope or TagFilters take effect on the next rebuild; group names are
			// copied into an array.
			return new DatabaseSettingsRegistryTree (domains)
			{
				GroupingMode = this.GroupingMode,
				Filters =
				{
					GroupNames		= this.groupSource.DetachBookmark.ToArray (),
					AddressingScope	= this.AddressingScope,
					LayerFilter		= localContext.UncheckSolution,
					TagFilters		= this.TagFilters
				}
			};
		}
	}
}
