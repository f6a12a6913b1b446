using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Encapsulates MADI connectors for an internal MADI port.
    /// </summary>
    internal sealed class InternalMadiConfiguration : MadiIoRange
    {
        #region Fields

        /// <summary>
        /// The parent IO.
        /// </summary>
        private readonly IEnvironment environment;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalMadiConfiguration" /> class.
        /// </summary>
        /// <param name="environment">Parent IO.</param>
        /// <param name="sampleRateStatus">Sample rate of this configuration.</param>
        public InternalMadiConfiguration(IEnvironment environment, ConsoleIO.ConsoleSampleRateStatus sampleRateStatus)
            : base(AudioEngine.InternalMadiConnectorIndices, (SampleRateStatus)sampleRateStatus, default(TdmScheme))
        {
            // The environment is kept so that every router card created later shares the same one.
            this.environment = environment;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates <see cref="RouterCardHost" />s for the MADI connectors of this configuration.
        /// </summary>
        /// <returns>List of <see cref="RouterCardHost" />s.</returns>
        public RouterCardHost[] CreateRouterCards()
        {
            // This uses the Select overload that passes the position, so router card indices are
            // zero-based and follow the connector order.
            return this.MadiConnectors.Select(this.CreateRouterCard).ToArray();
        }

        /// <summary>
        /// The index is the connector's position in MadiConnectors, not a physical connector
        /// number.
        /// </summary>
        private RouterCardHost CreateRouterCard(MadiConnector connector, int index)
        {
           return new RouterCardHost(index, environment, connector);
        }

        #endregion Methods
    }
   
}
