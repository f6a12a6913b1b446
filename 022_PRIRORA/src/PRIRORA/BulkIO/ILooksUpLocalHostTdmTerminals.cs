using PRIRORA.SolraLor.Connections;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Provides the ability to get send or receive terminals on a MADI port which is
    /// on the local DSP core host.
    /// </summary>
    public interface ILooksUpLocalHostTdmTerminals
    {
        /// <summary>
        /// Gets the Tx terminal.
        /// </summary>
        /// <param name="communicationsProtocol"><see cref="TdmCommunicationsProtocol"/></param>
        /// <param name="tdmPortIndex">Global MADI port index</param>
        /// <returns><see cref="Terminal"/></returns>
        Terminal GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int tdmPortIndex);

        /// <summary>
        /// Gets the Rx terminal.
        /// </summary>
        /// <param name="communicationsProtocol"><see cref="TdmCommunicationsProtocol"/></param>
        /// <param name="tdmPortIndex">Global MADI port index</param>
        /// <returns><see cref="Terminal"/></returns>
        Terminal GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int tdmPortIndex);
    }
}
