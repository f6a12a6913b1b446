namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// Extensions for working with <see cref="HostID"/> objects that have remote target hosts.
    /// </summary>
    public static class RemoteHostExtensions
    {
        /// <summary>
        /// The port number of the Dante terminal interface.
        /// </summary>
        public const int DanteTerminalPortNumber = 0;

        /// <summary>
        ///     Build a terminal connection to the host.
        /// </summary>
        /// <param name="hostId">The host Identifier.</param>
        /// <returns>The constructed destination point.</returns>
        public static Terminal BuildDanteTerminal(this HostID hostId)
        {
            // Every Dante terminal for a host uses port number DanteTerminalPortNumber.
            return new Terminal(hostId, DanteTerminalPortNumber);
        }
    }
}
