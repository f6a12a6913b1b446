using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// A component which provides access to an <see cref="NetManager"/> instance in terms of a singleton.
	/// </summary>
	[Export]
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( IServerBootstrapComponent ) )]
	internal sealed class NetManagerProvider : IServerBootstrapComponent
	{
		/// <summary>
		/// Set once when MEF creates the shared part; stays null until then, so reading Instance
		/// earlier yields null.
		/// </summary>
		private static NetManagerProvider instance;

		private readonly NetManager netManager;
		[ImportingConstructor]
		private NetManagerProvider( [Import] NetManager netManager )
		{
			// Shared creation policy means MEF makes only one instance, so this assignment happens
			// once per container.
			Instance = this;
			this.netManager = netManager;
		}

		/// <summary>
		/// The <see cref="NetManager"/> instance which is to be used by other SolraLor plugins.
		/// </summary>
		public NetManager NetManager
		{
			get
			{
				return netManager;
			}
		}

		/// <summary>
		/// The shared instance of this component.
		/// </summary>
		public static NetManagerProvider Instance
		{
			get
			{
				return instance;
			}
			private set
			{
				instance = value;
			}
		}
	}
}
