/*
 * Bundles the expansion's MADI resources: a MadiIoRange built from the given channel numbers and
 * sample-rate status, the SRC controller, and the Dante sample-rate push handler, all exposed
 * unchanged through the two resource interfaces.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AudioEngineLib.IO;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IODevice;

    public sealed class DanteExpansionMadiResources : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
    {
        readonly IControlsSrc srcController;

        readonly MadiIoRange madiIoRange;
        readonly DanteSampleRatePushHandler danteSampleRatePushHandler;

        public DanteExpansionMadiResources(int[] madiChannels, SampleRateStatus sampleRateStatus, IControlsSrc srcController, DanteSampleRatePushHandler danteSampleRatePushHandler)
        {
            this.madiIoRange = new MadiIoRange(madiChannels, sampleRateStatus);
            this.srcController = srcController;
            this.danteSampleRatePushHandler = danteSampleRatePushHandler;
        }

        #region IProvidesDanteExpansionMadiResources members

        public MadiIoRange MadiIoRange
        {
            get { return madiIoRange; }
        }

        public IControlsSrc SrcController
        {
            get { return srcController; }
        }

        /// <summary>
        /// The index is ignored; the push handler itself is returned as the sample-rate status for
        /// every index.
        /// </summary>
        public SampleRateStatus GetDanteSampleRateStatus(int index)
        {
            return danteSampleRatePushHandler;
        }

        /// <summary>
        /// The index is ignored and exactly one item is always yielded: the range's first
        /// connector, or the default value when the range has no connectors.
        /// </summary>
        public IEnumerable<MadiConnector> GetMadiConnectors(int index)
        {
            yield return MadiIoRange.MadiConnectors.FirstOrDefault();
        }

        #endregion
    }
}
