/*
 * Pairs an AddressedRoutesSpecifier with the routing context of the given
 * XmlFileCollectionMemoryResolver, so the specifier can be shown with network-decorated ids;
 * disposing drops both references.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	internal class DiskLoaderMemoryResolver : DisposableObject
	{
		private IRoutingContext context;
		private AddressedRoutesSpecifier specifier;

		public DiskLoaderMemoryResolver(XmlFileCollectionMemoryResolver localRoutes, AddressedRoutesSpecifier specifier)
		{
			AddressedRoutesSpecifier = specifier;
			context = localRoutes.ExtractComponent;
		}

		public AddressedRoutesSpecifier AddressedRoutesSpecifier
		{
			get { return specifier; }
			private set { specifier = value; }
		}

		public override string ToString()
		{
			// Uses the context, so it works only before disposal, which sets the context to null.
			return AddressedRoutesSpecifier.ToDecoratedString(context.NetManager, DecoratedStringFlags.IdAndComponent);
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if(canDisposeManagedResources)
				{
					AddressedRoutesSpecifier = null;
					context = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
