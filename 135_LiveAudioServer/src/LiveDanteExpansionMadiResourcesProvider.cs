/*
 * Bundles the MADI resources a Dante expansion MADI driver needs: a MadiIoRange built from the
 * constructor's domain, device and port-index arrays, an SRC controller, and a Dante sample-rate
 * source. Both per-index lookups ignore the index and answer for the single range.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace LiveAudioServer {
    public sealed class LiveDanteExpansionMadiResourcesProvider : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources {
        private readonly DanteSampleRatePushHandler _danteSampleRatePushHandler;

        public MadiIoRange MadiIoRange { get; }
        public IControlsSrc SrcController { get; }

        public LiveDanteExpansionMadiResourcesProvider(int[] madiPortNetDomainIds, int[] generalNetDeviceIds, int[] primaryMadiPortIndices,
            SampleRateStatus allowedSampleRatesIdeal,
            IControlsSrc srcController,
            DanteSampleRatePushHandler danteSampleRatePushHandler) {
            MadiIoRange = new MadiIoRange(madiPortNetDomainIds, generalNetDeviceIds, primaryMadiPortIndices, allowedSampleRatesIdeal);
            SrcController = srcController;
            _danteSampleRatePushHandler = danteSampleRatePushHandler;
        }

        /// <summary>
        /// Answers with the push handler for every index.
        /// </summary>
        public SampleRateStatus GetDanteSampleRateStatus(int index) {
            return _danteSampleRatePushHandler;
        }

        /// <summary>
        /// An iterator that yields exactly one element: the range's first connector, or the default
        /// value when the range has none. The body runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<MadiConnector> GetMadiConnectors(int index) {
            var madiConnector = MadiIoRange.MadiConnectors.FirstOrDefault();
            yield return madiConnector;
        }
    }
}
