using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Abstract base class for metered ProcessBlocks. Derived classes supporting meters have an extra property
    /// PublicMeters that defines the meters for this processing block. They will call this meter control class's 
    /// MakeMeter object when messages relating to metering are received. Class must also handle GetOutputSlot for
    /// its Outputs
    /// </summary>
    public abstract class MeteredProcessBlock : ProcessBlock, IMeteredProcessBlock
    {
        /// <summary>
        /// Holds the meters this block exposes. It is set only in the constructors and is exposed
        /// read-only.
        /// </summary>
        private List<MeterID> lastQuery;

        /// <summary>
        /// MeteredProcessBlock constructor
        /// </summary>
        /// <param name="connections">List of connections we will be send messages to</param>
        /// <param name="blockNum">The block number of this hardware object</param>
        /// <param name="meterID">The meter this block has</param>
        protected MeteredProcessBlock( ISendsToConnections connections, int blockNum, MeterID meterID)
            : base(connections, blockNum)
        {
            // Single-meter blocks still store a one-element list, so MeterIDList has the same
            // shape for both constructors. A null meterID is stored as it is.
            lastQuery = new List<MeterID>();
            lastQuery.Add(meterID);
        }

        /// <summary>
        /// Constructor for blocks which have more meters
        /// </summary>
        /// <param name="connections"> connections of this block</param>
        /// <param name="num"> number of this block</param>
        /// <param name="meterIDs"> list of meters this block has which can be gathered</param>
        public MeteredProcessBlock(ISendsToConnections connections, int num, List<MeterID> meterIDs)
            : base(connections, num)
        {
            // Copies the caller's list, so later changes to it do not alter this block's meters. A
            // null list throws ArgumentNullException.
            lastQuery = new List<MeterID>(meterIDs);
        }

        /// <summary>
        /// MeterIDList for this meter
        /// </summary>
        public IReadOnlyList<MeterID> MeterIDList => lastQuery;
    }
}
