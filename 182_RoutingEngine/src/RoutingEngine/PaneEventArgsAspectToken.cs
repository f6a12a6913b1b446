using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///   Extension to simplify native types.
    /// </summary>
    internal static class PaneEventArgsAspectToken
    {
        /// <summary>
        ///   Pass to an event targeting an <see cref="INetDecoratable"/> to save performance costs on ToDecoratedString.
        /// </summary>
        public static string DeployCommand(this IManagesNetwork network, INetDecoratable entity)
        {
            // A null network falls back to plain ToString, so the decorated form needs a network.
            return network == null ? entity.ToString() : entity.ToDecoratedString(network);
        }

        /// <summary>
        ///   Pass to multiple events targeting the same <see cref="INetDecoratable"/> to save performance costs on ToDecoratedString.
        /// </summary>
        public static string DeployCommand(this IManagesNetwork network, INetDecoratable entity, ref string cached)
        {
            // The first call stores the string in cached, and later calls return it unchanged even
            // if a different network or entity is passed.
            return cached ?? (cached = network == null ? entity.ToString() : entity.ToDecoratedString(network));
        }
    }
}
