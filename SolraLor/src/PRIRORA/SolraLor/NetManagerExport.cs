using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Gives composition parts that import a <see cref="NetManager"/>, its
    /// <see cref="ConnectionsManager"/> or the <see cref="CommunicationsProtocolRegistry"/> the
    /// node's ones.
    /// </summary>
    public sealed class NetManagerExport
    {
        [Export]
        public NetManager NetManager
        {
            get { return NetManager.Instance; }
        }

        [Export]
        public ConnectionsManager Connections
        {
            get { return NetManager.Instance.Connections; }
        }

        [Export]
        public CommunicationsProtocolRegistry CommunicationsProtocolRegistry
        {
            get { return Singleton<CommunicationsProtocolRegistry>.Instance; }
        }
    }
}
