/*
 * Bundles the MADI resources a Dante Expansion device needs. From the given channel ranges and
 * sample rate, it builds one MadiIoRange with no TDM scheme. It exposes the supplied SRC
 * controller and answers per-index queries from that single range and push handler. Both index
 * arguments are ignored, so every index gets the same sample rate status and the same first
 * connector.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains.Bound;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.BulkIO;

namespace LiveAudioServer
{
    /// <summary>
    /// This is the <see langword="sealed"/> implementation of the
    /// functionality required by a Dante Expansion device attached to a LiveAudioServer.
    /// </summary>
    public sealed class ServerSerializerSymbolSite : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
    {
        private readonly DanteSampleRatePushHandler _danteSampleRatePushHandler;

        /// <summary>
        /// Creates an instance of <see cref="ServerSerializerSymbolSite"/> 
        /// initialized with the given MADI I/O ranges.
        /// </summary>
        public ServerSerializerSymbolSite(int[] primaryInputRange,
                                            int[] primaryOutputRange,
                                            int[] secondaryInputOutputRanges,
                                            SampleRateStatus sampleRate,
                                            IControlsSrc srcController,
                                            DanteSampleRatePushHandler danteSampleRatePushHandler)
        {
            // The TDM scheme is always TdmNone, whatever the ranges are.
            MadiIoRange = new MadiIoRange(primaryInputRange: primaryInputRange,
                                          primaryOutputRange: primaryOutputRange,
                                          secondaryInputOutputRanges: secondaryInputOutputRanges,
                                          sampleRate: sampleRate,
                                          tdmScheme: TdmScheme.TdmNone);
            SrcController = srcController;
            _danteSampleRatePushHandler = danteSampleRatePushHandler;
        }

        #region IProvidesDanteExpansionMadiResources

        public MadiIoRange MadiIoRange { get; }

        public IControlsSrc SrcController { get; }

        /// <summary>
        /// The index is ignored, and the push handler itself is returned as the sample rate status.
        /// </summary>
        public SampleRateStatus GetDanteSampleRateStatus(int index)
        {
            return _danteSampleRatePushHandler;
        }

        /// <summary>
        /// Exactly one item is yielded. If the range has no connectors, that item is null.
        /// </summary>
        public IEnumerable<MadiConnector> GetMadiConnectors(int index)
        {
            yield return MadiIoRange.MadiConnectors.FirstOrDefault();
        }

        #endregion
    }
}
