/*
 * Builds the MADI terminal of an LDE device from its host ID and the fixed TDM connection instance
 * 1.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Madi;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    public static class HostExtensions
    {
        private const short TdmConnectionInstance = 1;

        public static Terminal BuildMadiTerminalAtLiveDanteExpansionDevice(
            this HostID hostId)
        {
            return new Terminal(hostId, TdmConnectionInstance);
        }
    }
}
