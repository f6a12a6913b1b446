/*
 * Pairs a route with the routing context that supplies the NetManager used to render it as text,
 * and drops both references on Dispose.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	#region Transition parameters

	sealed class DeviceContextServerLayout:IDisposable
	{
		public DeviceContextServerLayout(Route r,TemplateListServerLayout c)
		{
			this.Route=r;
			this.Context=c;
		}

		public Route Route
		{
			get
			{
				return this.route;
			}

			private set
			{
				this.route=value;
			}
		}

		public TemplateListServerLayout Context
		{
			get
			{
				return this.context;
			}

			private set
			{
				this.context=value;
			}
		}

		/// <summary>
		/// Throws ObjectDisposedException once Dispose has cleared Context, so ToString fails the
		/// same way after disposal.
		/// </summary>
		NetManager NetManager
		{
			get
			{
				TemplateListServerLayout localRoutingContext=this.Context;

				if(localRoutingContext==null)
					throw new ObjectDisposedException("RouteStateChanger has been disposed");

				return localRoutingContext.UncheckMethod;
			}
		}

		public override string ToString()
		{
			return this.Route.ToDecoratedString(this.NetManager);
		}

		~DeviceContextServerLayout()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer path does nothing because the fields hold only managed references;
		/// explicit Dispose clears them.
		/// </summary>
		void Dispose(bool disposing)
		{
			if(!disposing)
				return;

			this.Context=null;
			this.Route=null;
		}

		Route route;

		TemplateListServerLayout context;
	}

	#endregion
}
