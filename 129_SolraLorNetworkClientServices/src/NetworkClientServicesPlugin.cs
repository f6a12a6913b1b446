/*
 * Publishes the shared, composed plug-in instance through a static property that the private
 * constructor sets, and through it gives other code the system net manager. Instance stays null
 * until composition has created the part.
 */
using PRIRORA.SolraLor;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>Plug-in component (exports itself for composition).</summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class NetworkClientServicesPlugin : ServerBootstrapComponent
	{
		#region Instance

		private static NetworkClientServicesPlugin instance;

		private NetworkClientServicesPlugin()
		{
			Instance = this;
		}

		public static NetworkClientServicesPlugin Instance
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

		#endregion

		/// <summary>The systems net manager.</summary>
		public NetManager NetManager
		{
			get { return NetManager.Instance; }
		}
	}
}
