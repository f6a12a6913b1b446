/*
 * Generic base for view models that talk to a remote service through a manager and a single
 * worker. A subclass connects once with a client, which creates the worker, obtains the service
 * manager and then calls the TestCommand hook. Later calls queue actions on the worker, which runs
 * them against the manager if one is still set.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;


namespace Routing.ViewModels
{
	public abstract class
		TreeNodeProviderRegistryTree<TService, TClient> :
			ViewModel where TService : class, PRIRORA.RemotingFramework.ISubscribesServiceCallbacks, IKeepAlive
	{
		private DomainAttributeStubLoader<TService> serviceManager;
		private ReferenceConverterStubLoader worker;

		protected bool ServiceIsReady
		{
			get { return serviceManager != null; }
		}

		protected abstract TraceSource Trace { get; }

		/// <summary>
		/// Returns false without queuing when not connected; true only means the action was queued,
		/// not that it ran or succeeded.
		/// </summary>
		protected bool FormatConfigAndTestStream(System.Action<TService> action)
		{
			if (!ServiceIsReady)
				return false;

			worker.UnregisterEditor(
				() =>
				{
					// Read again inside the queued action because the action runs later on the
					// worker, and it is skipped if the manager is null by then.
					var manager = serviceManager;
					if (manager != null)
						manager.ConnectWindow(action);
				});

			return true;
		}

		protected void FindMethodAndTestStream<TClientImpl>(TClientImpl client)
			where TClientImpl : DriveSettingsRegistryTree<TService>,
			TClient
		{
			if (ServiceIsReady)
				throw new System.InvalidOperationException("Already connected to service.");
			// The worker is created before the manager, so whenever ServiceIsReady is true the
			// worker already exists for FormatConfigAndTestStream.
			worker = new ReferenceConverterStubLoader(base.GetType().ToString(), Trace, System.Threading.ThreadPriority.Normal);
			serviceManager = ProjectCollectionRegistryTree.DetachBookmark<
				TService, TClient, TClientImpl>(client);
			// Called last so subclasses overriding this hook already see ServiceIsReady as true.
			TestCommand();
		}

		protected virtual void TestCommand()
		{
		}
	}
}
