/*
 * Exposes one shared MEF part, exported both as IServerBootstrapComponent and as its own type. Its
 * private constructor stores the created object in the static Instance, and NetManager forwards to
 * NetManager.Instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class NetManagerComponent : ServerBootstrapComponent
    {
        static NetManagerComponent instance;

        NetManagerComponent()
        {
            // Instance stays null until composition builds this part, so any static reader of
            // Instance must run after that.
            Instance = this;
        }

        public static NetManagerComponent Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        public NetManager NetManager
        {
            get { return NetManager.Instance; }
        }
    }
}
