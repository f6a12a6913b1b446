using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace PRIRORA.DanteBulkIO
{
    /// <summary>
    /// Exposes Dante Expansion engine resources that are necessary to calculate the maximum accessible <see cref="PortionID.TdmRENSAVIA3"/>
    /// channels available from the MADI connection.
    /// </summary>
    public interface IProvidesDanteExpansionMadiResources
    {
        /// <summary>
        /// MADI I/O range
        /// </summary>
        MadiIoRange MadiIoRange { get; }

        /// <summary>
        /// Dante Expansion MADI router connector
        /// </summary>
        MadiConnector MadiConnector { get; }

        /// <summary>
        /// Sample rate status of the Dante network.
        /// </summary>
        SampleRateStatus DanteSampleRateStatus { get; }

        /// <summary>
        /// <see cref="IControlsSrc"/> of the Dante Expansion engine.
        /// </summary>
        IControlsSrc SrcController { get; }
    }
}
