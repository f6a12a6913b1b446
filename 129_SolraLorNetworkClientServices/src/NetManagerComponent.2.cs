/*
 * Exposes one MEF-shared component whose private constructor stores itself in a static Instance,
 * giving other classes a static route to the NetManager singleton.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {
using PRIRORA.SolraLor;
using System.ComponentModel.Composition;
		[Export]
[PartCreationPolicy(CreationPolicy.Shared), Export(typeof(PRIRORA.UtilsLib.Composition.IServerBootstrapComponent))]
internal sealed class NetManagerComponent: PRIRORA.UtilsLib.Composition.ServerBootstrapComponent
{
	private static NetManagerComponent instance;
	private NetManagerComponent() {
		Instance = this;
	}
	/// <summary>
	/// Stays null until the constructor has run once.
	/// </summary>
	public static NetManagerComponent Instance {
		get {
			return (instance);
		}
		private set {
			instance = value;
		}
	}
	public NetManager Manager {
		get {
			return (NetManager.Instance);
		}
	}
}
}
