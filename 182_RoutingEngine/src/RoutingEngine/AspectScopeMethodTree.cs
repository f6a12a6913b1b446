/*
 * Bundles an addressed-routes specifier with the routing context taken from a snapshotting
 * context, so later code can reach both through one object. ToString renders the specifier with
 * host names through that context's net manager, and disposal drops both references.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using Snapshotting = PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.RoutingEngine
{
	#region AspectScopeMethodTree Class

	internal class AspectScopeMethodTree : DisposableObject
	{
		private AddressedRoutesSpecifier _addressedRoutesSpecifier;
		private IRoutingContext _routingContext;

		/// <summary>
		/// The routing context is read from snapshottingContext here, so passing null throws at
		/// construction rather than on later use.
		/// </summary>
		public AspectScopeMethodTree(Snapshotting.SnapshottingContext snapshottingContext, AddressedRoutesSpecifier specifier)
		{
			AddressedRoutesSpecifier = specifier;
			RoutingContext = snapshottingContext.RoutingContext;
		}

		public AddressedRoutesSpecifier AddressedRoutesSpecifier
		{
			get { return _addressedRoutesSpecifier; }
			private set { _addressedRoutesSpecifier = value; }
		}

		public IRoutingContext RoutingContext
		{
			get { return _routingContext; }
			private set { _routingContext = value; }
		}

		public override string ToString()
		{
			// Valid only before Dispose, because Dispose sets both properties to null.
			return AddressedRoutesSpecifier.ToDecoratedString(RoutingContext.NetManager, 
				PRIRORA.SolraLor.DecoratedStringFlags.ShowHostName 
		);
		}

		/// <summary>
		/// The dispose logic that provides the actual release of resources.
		/// </summary>
		/// <param name="canDisposeManagedResources">True if managed resources can be disposed, false if
		/// only unmanaged can be disposed.</param>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			// The try/finally makes base.Dispose run even if clearing the references throws.
			try
			{
				if ( canDisposeManagedResources )
				{
					AddressedRoutesSpecifier = null;
					RoutingContext = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}

	#endregion AspectScopeMethodTree Class
}
