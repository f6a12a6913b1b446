namespace PRIRORA.BulkIO.GenericControl
{
    using System.Collections.Generic;

    using PRIRORA.AudioEngineLib.IO;
    using PRIRORA.DspIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Describes a contiguous block of <see cref="MadiConnector"/>s.
    /// </summary>
    public class MadiIoRange
    {
        /// <summary>
        /// MADI conntextors
        /// </summary>
        private readonly IEnumerable<MadiConnector> madiConnectors;

        /// <summary>
        /// Current SampleRate status
        /// </summary>
        private readonly SampleRateStatus sampleRateStatus;


        /// <summary>
        /// Initializes a new instance of the <see cref="MadiIoRange"/> class.
        /// </summary>
        /// <param name="bulkIOConnectorIndices">
        /// The indices of bulk io connectors associated with this MADI IO range.
        /// </param>
        /// <param name="lockStatusIndices">
        /// The indices of lockStatusArray within the Memory table associated with this MADI IO range.
        /// </param>
        /// <param name="redundancyStatusIndices">
        /// The indices of redundancyStatusArray within the Memory table associated with this MADI IO range.
        /// </param>
        /// <param name="sampleRateStatus">
        /// The current sampleRateStatus
        /// </param>
        /// <param name="tdmScheme">
        /// TDM scheme.
        /// </param>
        public MadiIoRange(
            IEnumerable<int> bulkIOConnectorIndices,
            IEnumerable<int> lockStatusIndices,
            IEnumerable<int> redundancyStatusIndices,
            SampleRateStatus sampleRateStatus,
            TdmScheme tdmScheme = TdmScheme.InterleavedPorts)
        {
            // Lock and redundancy index lists are not asserted here; they are passed as they are
            // to MadiConnector.CreateRange.
            PriroraAssert.Assert(bulkIOConnectorIndices != null, "bulkIOConnectorIndices != null");
            PriroraAssert.Assert(sampleRateStatus != null, "sampleRateStatus != null");

            this.sampleRateStatus = sampleRateStatus;

            // The connectors share this range's SampleRateStatus object, so a later change of rate
            // there is seen through every connector.
            this.madiConnectors = MadiConnector.CreateRange(bulkIOConnectorIndices, lockStatusIndices, redundancyStatusIndices, this.SampleRateStatus, MemoryControllersProvider.Instance, IndexedBulkIOProvider.Instance, tdmScheme);
        }

        #region Properties

        /// <summary>
        /// Gets the MADI connectors associated with this MADI IO range.
        /// </summary>
        public IEnumerable<MadiConnector> MadiConnectors => madiConnectors;

        /// <summary>
        /// Gets the number of bulkIOConnectors per
        /// <see cref="MadiConnector"/>.
        /// </summary>
        public ushort ConnectedIOCountPerConnector => this.SampleRate.MadiConnectionChannelCount();

        /// <summary>
        /// Gets the status the SampleRate of this MADI IO range.
        /// </summary>
        public SampleRateStatus SampleRateStatus => this.sampleRateStatus;

        /// <summary>
        /// Gets the SampleRate.
        /// </summary>
        public SampleRate SampleRate
        {
            get
            {
                // The rate is nullable while no rate is known; reading SampleRate in that state
                // fails the assert below rather than returning a default.
                SampleRate? sampleRate = this.SampleRateStatus.SampleRate;
                PriroraAssert.Assert(sampleRate != null, "sampleRate != null");
                return sampleRate.Value;
            }
        }

        #endregion
    }
}
