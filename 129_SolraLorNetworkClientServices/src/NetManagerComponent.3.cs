/*
 * Gives composed parts a static handle to the networking manager. MEF creates one shared instance,
 * and its constructor publishes itself as Instance.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Composition;

using SolraLorNetManager = PRIRORA.SolraLor.NetManager;

using System.ComponentModel.Composition;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class NetManagerComponent : ServerBootstrapComponent
  {
    private static NetManagerComponent instance;
    public  static NetManagerComponent Instance { get { return instance; } private set { instance = value; } }


    public SolraLorNetManager NetManager => SolraLorNetManager.Instance;




    /// <summary>
    /// Instance stays null until MEF builds this part, so reading Instance.NetManager before
    /// composition throws.
    /// </summary>
    private NetManagerComponent() => Instance = this;
  }
}
