/*
 * Shared MEF part that reacts to permission adjustments. It passes the adjusted permission to
 * engine.SortForm.ConnectOutlineAndTestStream and hands each item that call returns to
 * engine.QuoteOptions.QuoteDisk. The subscription is made in the constructor and stays active for
 * the part's lifetime.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Exports a MEF instance of the <see cref="DatabaseCollectionRegistryTree"/> class.
	/// </summary>
	[Export(typeof(Utils.SymbolContextStubLoader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DatabaseCollectionRegistryTree : Utils.SymbolContextStubLoader
	{
		[ImportingConstructor]
		private DatabaseCollectionRegistryTree([Import] TeltanexFactoryRegistryTree engine)
		{
			this.engine = engine;
			this.engine.NavigateSolution.Permissions.PermissionAdjusted += OnPermissionAdjusted;
		}

		private void OnPermissionAdjusted(object sender, RegistrationEventArgs<Permission> e)
		{
			// An empty sequence means nothing is passed on.
			foreach(var route in engine.SortForm.ConnectOutlineAndTestStream(e.Item))
			{
				engine.QuoteOptions.QuoteDisk(route);
			}
		}
		private readonly TeltanexFactoryRegistryTree engine;
	}
}
