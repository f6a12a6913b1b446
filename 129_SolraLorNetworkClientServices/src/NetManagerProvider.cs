/*
 * Gives the network client services a static handle on the running NetManager. The container
 * creates one shared instance, whose constructor publishes it through Instance, and Manager
 * forwards to NetManager.Instance on every read.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class NetManagerProvider : ServerBootstrapComponent
    {
        private static NetManagerProvider instance;

        private NetManagerProvider()
        {
            // Instance stays null until the container constructs this part.
            Instance = this;
        }

        public static NetManagerProvider Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        public NetManager Manager
        {
            get { return NetManager.Instance; }
        }


    }
}
