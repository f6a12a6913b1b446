/*
 * Makes the NetManager reachable from code that MEF does not compose. The single shared provider,
 * built by MEF with the NetManager injected, stores itself in the static Instance that the
 * services read, so Instance is null until MEF has built it.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// It is exported under its own type as well as IServerBootstrapComponent, so other parts such
	/// as ServiceBootstrapper can import it directly.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class NetManagerProvider : IServerBootstrapComponent
	{
		private static NetManagerProvider instance;
		private readonly NetManager domainManager;

		[ImportingConstructor]
		private NetManagerProvider([Import]NetManager netManager)
		{
			NetManagerProvider.Instance = this;
			domainManager = netManager;
		}

		public static NetManagerProvider Instance
		{
			get { return instance; }
			private set { instance = value; }
		}

		public NetManager NetManager
		{
			get { return domainManager;	}
		}
	}
}
