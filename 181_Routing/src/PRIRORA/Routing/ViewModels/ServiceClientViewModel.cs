using System;
using System.Diagnostics;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.Routing.ViewModels
{
	/// <summary>
	/// Base of the presenters that are clients of a routing service: it connects to the service
	/// with the presenter's callback (the framework finds the service on the network and
	/// subscribes the callback once connected) and runs the presenter's calls on it while it is
	/// available.
	/// </summary>
	public abstract class ServiceClientViewModel<TService, TCallback> : ViewModel
		where TService : class, ISubscribesServiceCallbacks, IKeepAlive
		where TCallback : class
	{
		private readonly SeverityTraceSource trace;

		private IAccessesService<TService> serviceAccessor;

		private ServiceClientContext serviceClientContext;

		protected ServiceClientViewModel(SeverityTraceSource trace)
		{
			this.trace = trace;
		}

		/// <summary>
		/// True once connected to the service.
		/// </summary>
		protected bool ServiceIsReady
		{
			get { return serviceAccessor != null; }
		}

		/// <summary>
		/// The presenter is put to use; a presenter that connects on loading does so here.
		/// </summary>
		public virtual void Load()
		{
		}

		/// <summary>
		/// Connects to the service; the callback receives the service's calls once subscribed.
		/// </summary>
		protected void ConnectToService<TCallbackImplementation>(TCallbackImplementation callback, ServiceClientContext context)
			where TCallbackImplementation : ServiceCallback<TService>, TCallback
		{
			serviceClientContext = context;
			trace.TraceEvent(TraceEventType.Information, 0, "ConnectToService: {0} for {1}", typeof(TService), context);
			serviceAccessor = ServiceConnector.ConfigureConnectionToRemoteService<TService, TCallback, TCallbackImplementation>(callback);
		}

		/// <summary>
		/// Runs the action on the service; false when not connected or the service is not available.
		/// </summary>
		protected bool AccessService(Action<TService> action)
		{
			var accessor = serviceAccessor;
			if (accessor == null)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "AccessService: {0} not connected to {1}", serviceClientContext, typeof(TService));
				return false;
			}

			return accessor.AccessService(action);
		}
	}
}
