/*
 * Starts the network client services at composition time and exposes the shared network model they
 * read. The bootstrap's importing constructor receives every exported service descriptor and
 * builds and opens each one. Because it also imports NetworkModel, composition constructs that
 * shared model, which publishes itself as Instance, before any service is opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ServerBootstrap : IDisposable, IServerBootstrapComponent
	{
		[ImportingConstructor]
		ServerBootstrap(NetworkModel networkModel, [ImportMany] IEnumerable<IDescribesService> serviceDescriptors)
		{
			TraceConstruction();

			foreach (IDescribesService item in serviceDescriptors)
				item.BuildAndOpenManagedService();
		}

		public void TraceConstruction() => this.TraceConstructionExtension();

		#region IDisposable implementation

		public void Dispose() => Dispose(true);

		void Dispose(Boolean disposing)
		{ }

		#endregion IDisposable implementation
	}

	/// <summary>
	/// Provides access to the global network model.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class NetworkModel : ServerBootstrapComponent
	{
		static NetworkModel instance;

		private NetworkModel() => Instance = this;

		public static NetworkModel Instance
		{
			get => instance;

			private set => instance = value;
		}

		/// <summary>
		/// Passes through to NetManager.Instance on every access rather than caching it.
		/// </summary>
		public NetManager Manager => NetManager.Instance;
	}
}
