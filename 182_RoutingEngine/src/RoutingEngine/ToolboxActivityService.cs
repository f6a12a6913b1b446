/*
 * Disposable holder for one addressed-routes specifier and the routing context, which is used to
 * format the specifier as text. On managed disposal both references are dropped. The base Dispose
 * always runs afterwards because it is called from a finally block.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
	internal class ToolboxActivityService : DisposableObject
	{
		private IRoutingContext context;
		private AddressedRoutesSpecifier specifier;

		public ToolboxActivityService(NetworkQueueActivityService snapshotContext, AddressedRoutesSpecifier specifier)
		{
			AddressedRoutesSpecifier = specifier;
			context = snapshotContext.CloseStub;
		}

		public AddressedRoutesSpecifier AddressedRoutesSpecifier
		{
			get { return specifier; }
			private set
			{
				specifier = value;
			}
		}


		public override string ToString()
		{
			return AddressedRoutesSpecifier.ToDecoratedString(context.NetManager);
		}


		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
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
