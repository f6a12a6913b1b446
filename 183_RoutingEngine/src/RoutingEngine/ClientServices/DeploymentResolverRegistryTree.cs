/*
 * Serves remote routing queries with one service instance per client session, each session object
 * built by FindPlugin. MEF creates a shared holder for the optional domain list and hands it to
 * the exported stream class, whose constructor places it in a static field that every later
 * session reads.
 */
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Service class for queries from remote clients. 
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	public sealed class DeploymentResolverRegistryTree : ClientTableRegistryTree<PageCollectionRegistryTree>, 
		IRoutingQueryService, IKeepAlive
	{
		/// <summary>
		/// Set only by the CommandDictionaryRegistryTree constructor; FindPlugin dereferences it,
		/// so that constructor must have run first or session creation throws
		/// NullReferenceException.
		/// </summary>
		private static DiskStackRegistryTree handlerDisposed;

		private static readonly SeverityTraceSource TraceSource =
			new SeverityTraceSource("RoutingQueryService", true);

		#region Construction and Registry

		public DeploymentResolverRegistryTree()
			: base("RoutingQueryService", TraceSource)
		{
		}

		#endregion

		protected override PageCollectionRegistryTree FindPlugin(SubjectStyle urlList)
		{
			return new PageCollectionRegistryTree(this, BuilderServiceRegistryTree.ConnectWindow(urlList, this),
			                               handlerDisposed.TestStream);
		}

		#region Construction Class

		[Export]
		[PartCreationPolicy(CreationPolicy.Shared)]
		private class DiskStackRegistryTree
		{
			private readonly DomainListRegistryTree urlList;

			/// <summary>
			/// AllowDefault lets composition succeed with no exported DomainListRegistryTree, in
			/// which case TestStream returns null.
			/// </summary>
			[ImportingConstructor]
			private DiskStackRegistryTree([Import(AllowDefault = true)] DomainListRegistryTree urlList)
			{
				this.urlList = urlList;
			}

			public DomainListRegistryTree TestStream
			{
				get { return urlList; }
			}
		}

		[Export(typeof (ControlStreamRegistryTree))]
		private class CommandDictionaryRegistryTree : StreamCollectionRegistryTree<DeploymentResolverRegistryTree,
			IRoutingQueryService>
		{
			[ImportingConstructor]
			private CommandDictionaryRegistryTree(DiskStackRegistryTree urlList)
			{
				DeploymentResolverRegistryTree.handlerDisposed = urlList;
			}
		}


		#endregion
	}
}
