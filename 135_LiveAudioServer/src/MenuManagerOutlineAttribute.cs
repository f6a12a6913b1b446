/*
 * Bundles the MADI resources for a Dante Expansion or dual-domain setup. These are a MADI-only IO
 * range built from the card and port index arrays, the SRC controller, and the Dante sample rate
 * push handler, which also serves as the sample rate status. Both lookup methods ignore their
 * index, so every index gets the same status and the same single connector.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
    public sealed class MenuManagerOutlineAttribute : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
    {
        #region Private Fields

        private readonly DanteSampleRatePushHandler danteSampleRatePushHandler;
        private readonly MadiIoRange madiIoRange;
        private readonly IControlsSrc srcController;
        #endregion

        public MenuManagerOutlineAttribute(int[] madiCardIndexes, int[] lfPortIndexes, int[] hfPortIndexes,
            SampleRateStatus sampleRateStatus, IControlsSrc srcController, DanteSampleRatePushHandler danteSampleRatePushHandler)
        {
            this.madiIoRange = new MadiIoRange(madiCardIndexes, lfPortIndexes, hfPortIndexes, sampleRateStatus, TdmScheme.MadiOnly);
            this.srcController = srcController;
            this.danteSampleRatePushHandler = danteSampleRatePushHandler;
        }

        public MadiIoRange MadiIoRange => madiIoRange;

        public IControlsSrc SrcController => srcController;

        public SampleRateStatus GetDanteSampleRateStatus(int index)
        {
            // The push handler itself is returned as the SampleRateStatus, whatever index is
            // requested.
            return danteSampleRatePushHandler;
        }
        
        public IEnumerable<MadiConnector> GetMadiConnectors(int index)
        {
            // This yields exactly one item, which is the default value when the range has no
            // connectors.
            yield return MadiIoRange.MadiConnectors.FirstOrDefault();
        }
    }
}
