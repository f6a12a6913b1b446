/*
 * Shared MEF part that reacts when a permission is about to be deregistered. It passes the
 * permission to engine.SortForm.ConnectOutlineAndTestStream and hands each item that call returns
 * to engine.QuoteOptions.QuoteDisk. The handler is attached in the constructor, so it is active as
 * soon as MEF composes the part.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Exports a MEF instance of the <see cref="ConnectionAttributeRegistryTree"/> class.
	/// </summary>
	[Export(typeof(Utils.SymbolContextStubLoader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ConnectionAttributeRegistryTree : Utils.SymbolContextStubLoader
	{
		[ImportingConstructor]
		private ConnectionAttributeRegistryTree([Import] TeltanexFactoryRegistryTree engine)
		{
			this.engine = engine;
			// Subscribing here ties the handler's lifetime to the shared part; nothing in this
			// class detaches it.
			this.engine.NavigateSolution.Permissions.PermissionToBeDeregistered += OnPermissionToBeDeregistered;
		}

		private void OnPermissionToBeDeregistered(object sender, RegistrationEventArgs<Permission> e)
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
