/*
 * Bundles the MADI resources for a Dante expansion or dual-domain device: an IO range built from
 * the given MADI, port and channel ids at one-times TDM, the SRC controller, and a Dante
 * sample-rate push handler. The index-taking getters ignore their index, so every index returns
 * the same values.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
    public sealed class MenuItemLoaderEditorSerializer : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
    {
        private readonly DanteSampleRatePushHandler danteSampleRatePushHandler;
        private readonly MadiIoRange madiIoRange;
        private readonly IControlsSrc srcController;

        public MenuItemLoaderEditorSerializer(int[] madiId, int[] portIds, int[] channelIds, SampleRateStatus sampleRateStatus, IControlsSrc src, DanteSampleRatePushHandler danteSampleRatePushHandler)
        {
            madiIoRange = new MadiIoRange(madiId, portIds, channelIds, sampleRateStatus, TdmScheme.OneX);
            srcController = src;
            this.danteSampleRatePushHandler = danteSampleRatePushHandler;
        }

        public MadiIoRange MadiIoRange => madiIoRange;

        public IControlsSrc SrcController => srcController;

        /// <summary>
        /// The push handler itself is returned as the SampleRateStatus, so the status always
        /// reflects that handler.
        /// </summary>
        public SampleRateStatus GetDanteSampleRateStatus(int index) => danteSampleRatePushHandler;

        public IEnumerable<MadiConnector> GetMadiConnectors(int index)
        {
            // Yields exactly one item: the range's first connector, or the default value if the
            // range has no connectors.
            yield return MadiIoRange.MadiConnectors.FirstOrDefault();
        }
    }
}
