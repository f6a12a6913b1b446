/*
 * Bundles the MADI resources for the expansion port. The constructor builds a MadiIoRange from the
 * main port net IDs and the given sample-rate status using the standard TDM scheme, and keeps the
 * SRC controller and push handler exactly as passed in. Consumers reach these through the two
 * implemented interfaces, and both lookup methods ignore their index argument.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// For access to Dante expansion IO sample rate statuses.
    /// </summary>
    public sealed class MenuItemEditorGroupAttribute : 
        IProvidesDanteExpansionMadiResources,
        IProvidesDualDomainMadiResources
    {
        private readonly MadiIoRange madiIoRange;
        private readonly IControlsSrc srcController;
        private readonly DanteSampleRatePushHandler sampleRatePushHandler;
        /// <summary>
        /// Main MADI port net IDs.
        /// </summary>
        public MenuItemEditorGroupAttribute(
            int[] mainMadiPortNetIds, 
            SampleRateStatus danteBulkIOSampleRatePushHandler,
            IControlsSrc srcController,
            DanteSampleRatePushHandler danteSampleRatePushHandler)
        {
            madiIoRange = new MadiIoRange(mainMadiPortNetIds, danteBulkIOSampleRatePushHandler, TdmScheme.StandardTdm);
            this.srcController = srcController;
            sampleRatePushHandler = danteSampleRatePushHandler;
        }

        public MadiIoRange MadiIoRange { get { return madiIoRange; } }
        public IControlsSrc SrcController { get { return srcController; } }

        /// <summary>
        /// Returns the stored push handler for every index, so all callers share one sample-rate
        /// status object.
        /// </summary>
        public SampleRateStatus GetDanteSampleRateStatus(int index)
        {
            return sampleRatePushHandler;
        }

        public IEnumerable<MadiConnector> GetMadiConnectors(int index)
        {
            // Yields exactly one item: the range's first connector, or null if the range has none,
            // whatever the index.
            yield return madiIoRange.MadiConnectors.FirstOrDefault();
        }
    }
}
