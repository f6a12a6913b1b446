namespace PRIRORA.SolraLor
{
    public static class NetDecoratableExtensions
    {
        /// <summary>
        /// The decorated string as the node's own <see cref="NetManager"/> gives it.
        /// </summary>
        public static string ToDecoratedString(this INetDecoratable decoratable, DecoratedStringFlags flags = DecoratedStringFlags.Default)
        {
            return decoratable.ToDecoratedString(NetManager.Instance, flags);
        }

        /// <summary>
        /// The decorated string with the default decorations.
        /// </summary>
        public static string ToDecoratedString(this INetDecoratable decoratable, NetManager netManager)
        {
            return decoratable.ToDecoratedString(netManager, DecoratedStringFlags.Default);
        }
    }
}
