using System;
using System.ComponentModel.Composition;

using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Create connection instances for terminals on the local host 
    /// that connect to Blacklight devices.
    /// </summary>
    [Export(typeof(LocalHostTdmConnectionFactory))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class LocalHostBlacklightConnectionFactory : LocalHostTdmConnectionFactory
    {
        #region Public functions

        /// <summary>
        /// Instantiate l new LocalHostBlacklightConnectionFactory.
        /// </summary>
        private LocalHostBlacklightConnectionFactory() :
            base(BlacklightCommunicationsProtocol.Instance)
        { }

        /// <summary>
        /// Gets a terminal representing resources that chan be used by a Blacklight
        /// dspCore each associated with the designated Blacklight port.
        /// </summary>
        /// <param name="portDriver">Blacklight port.</param>
        /// <returns>Local TDM terminal.</returns>
        public Terminal GetLocalBlacklightTerminal(BlacklightPortDriver portDriver)
        {
            PriroraAssert.Assert(portDriver != null, "GetLocalBlacklightTerminal: portDriver is null");
            // Uses the zero-based IndexInRange; the offset to the terminal number is added in
            // GetLocalTerminal.
            return GetLocalTerminal((short) portDriver.IndexInRange, SignalFlows.None);
        }

        /// <summary>
        /// Gets a terminal representing resources that chan be used by a Blacklight
        /// dspCore each associated with the TDM port specified by the BlacklightPortIndex.
        /// </summary>
        /// <param name="localTdmPortIndex">Index of the TDM port to which we want to connect.</param>
        /// <param name="signalFlow">Should be SignalFlows.None for Blacklight device.</param>
        /// <returns>Local TDM terminal.</returns>
        public override Terminal GetLocalTerminal(short localTdmPortIndex, SignalFlows signalFlow)
        {
            // The signalFlow argument is ignored; the terminal number is the index plus
            // BacklightPortIndexWithinPort, so port index 0 maps to terminal 1 and terminal 0 is
            // never produced here.
            var terminal = new Terminal(LocalHostId, (short) (BacklightPortIndexWithinPort + localTdmPortIndex));
            return terminal;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Offset added to every local TDM port index to form the terminal number.
        /// </summary>
        const short BacklightPortIndexWithinPort = 1;

        #endregion
    }
}
