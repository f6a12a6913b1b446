using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// Allows us to fetch the ports on the MADI card that support dual domain connections.
    /// </summary>
    public interface IProvidesDualDomainMadiResources
    {
        MadiIoRange MadiIoRange { get; }

        IControlsSrc SrcController { get; }

        /// <summary>
        /// Returns the sample rate status for the given index.
        /// </summary>
        SampleRateStatus GetDanteSampleRateStatus(int index);

        /// <summary>
        /// rangeIndex defaults to 0, the first range.
        /// </summary>
        IEnumerable<MadiConnector> GetMadiConnectors(int rangeIndex = 0);
    }
}
