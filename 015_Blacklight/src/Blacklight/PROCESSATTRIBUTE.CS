namespace Blacklight
{
#region USING_DIRECTIVES

using System.Collections.Generic;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib.Composition;

#endregion

    /// <summary>
    ///     Describes information on a block of multiplex slots that are available for connections with Blacklight audio
    ///     streams.
    /// </summary>
    internal class ProcessAttribute : EphemeralObject
    {
        #region CONSTANTS

        /// <summary>
        /// The slots per block.
        /// </summary>
        private const int SlotsPerBlock = 64;

        #endregion

        #region READ-ONLY FIELDS

        /// <summary>
        ///     The number of Blacklight channels.
        /// </summary>
        private readonly ushort channelCount;

        /// <summary>
        ///     The start index.
        /// </summary>
        private readonly int startSlot;

        /// <summary>
        ///     The fully connected MADI ports.
        /// </summary>
        private readonly int connectedMadiPortCount;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessAttribute" /> class.
        /// </summary>
        /// <param name="blockNumber">The block number.</param>
        /// <param name="sampleRate">The sample rate.</param>
        public ProcessAttribute(int blockNumber, SampleRate sampleRate)
        {
            this.channelCount = sampleRate.BlacklightConnectionChannelCount();
            this.startSlot = blockNumber * this.channelCount;
            this.connectedMadiPortCount = this.channelCount / ProcessAttribute.SlotsPerBlock;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Connects the MADI connectors to consecutive TDM slot blocks and disconnects the remaining ones.
        /// </summary>
        /// <param name="madiConnectors">The MADI connectors.</param>
        public void ViewContextAndClearCommand(IEnumerable<MadiConnector> madiConnectors)
        {
            MadiConnector[] connectors = madiConnectors.ToArray();
            int slot = this.startSlot;
            foreach (MadiConnector connector in connectors.Take(this.connectedMadiPortCount))
            {
                connector.ConfigureConnectionsToTdmSlots((ushort)ProcessAttribute.SlotsPerBlock, slot);
                slot += ProcessAttribute.SlotsPerBlock;
            }

            foreach (MadiConnector connector in connectors.Skip(this.connectedMadiPortCount))
            {
                connector.DisconnectFromTdmSlots();
            }
        }

        /// <summary>
        ///     Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        /// <seealso cref="M:System.Object.ToString()" />
        public override string ToString()
        {
            return string.Format(
                "TdmBlockConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", 
                this.channelCount, 
                this.startSlot, 
                this.connectedMadiPortCount);
        }
               
        #endregion
    }
}
