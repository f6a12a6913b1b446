/*
 * Live family store of meter source loaders: it builds one CommandLoader per strip type, each with
 * its own set of ConfigTree options, and maps an assigner regularity to the matching loader. The
 * options are not kept in fields; each is bound to its loader through its constructor, and the one
 * marked default sets that loader's source during construction. Channel strips default to post
 * trim on the input block, and every other loader defaults to post processing. Lookups for
 * regularities outside the listed groups log an error and get the base class's fallback loader.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ResourceConverter : SymbolFactory
    {
        #region member variables

        /// <summary>
        /// Label pairs handed to each option's switch assigner, shared by every loader built here.
        /// </summary>
        private static readonly string[] inputNames = { "In", "Input" };
        private static readonly string[] postNames = { "Post", "Post All" };
        private static readonly string[] preNames = { "Pre", "Pre Fader" };
        private static readonly string[] trimNames = { "Trim", "Post Trim" };

        /// <summary>
        /// Each loader below owns one option group and its shared IntercancelSet.
        /// </summary>
        private readonly CommandLoader channelSelector;
        private readonly CommandLoader auxSelector;
        private readonly CommandLoader busSelector;
        private readonly CommandLoader talkbackSelector;
        private readonly CommandLoader matrixSelector;
        private readonly CommandLoader soloSelector;

        #endregion

        public ResourceConverter()
        {
            // For channel options, the post trim one points at the input block and is the default,
            // so the channel source starts there rather than at the loader's initial assigned
            // site.
            channelSelector = new CommandLoader();
            // The same name strings appear in the Broadcast store; CommandLoader's static
            // constructor builds only one of the two stores.
            new ConfigTree("ChanMeterSourceInput", inputNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("ChanMeterSourcePostProc", postNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("ChanMeterSourcePreFader", preNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            // The trailing true marks the default option, and each loader built here has exactly
            // one.
            new ConfigTree("ChanMeterSourcePostTrim", trimNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.InputBlock), true);

            // Aux and bus options match each other, with post trim on the simple bus trim block
            // and post processing as the default.
            auxSelector = new CommandLoader();
            new ConfigTree("AuxMeterSourceInput", inputNames, auxSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("AuxMeterSourcePostProc", postNames, auxSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            new ConfigTree("AuxMeterSourcePreFader", preNames, auxSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree("AuxMeterSourcePostTrim", trimNames, auxSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.SimpleBusTrimBlock));

            busSelector = new CommandLoader();
            new ConfigTree("BusMeterSourceInput", inputNames, busSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("BusMeterSourcePostProc", postNames, busSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            new ConfigTree("BusMeterSourcePreFader", preNames, busSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree("BusMeterSourcePostTrim", trimNames, busSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.SimpleBusTrimBlock));

            // Solo options differ from aux only in using the bus trim block for post trim.
            soloSelector = new CommandLoader();
            new ConfigTree("SoloChanMeterSourceInput", inputNames, soloSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("SoloChanMeterSourcePostProc", postNames, soloSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            new ConfigTree("SoloChanMeterSourcePreFader", preNames, soloSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree("SoloChanMeterSourcePostTrim", trimNames, soloSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.BusTrimBlock));

            // Talkback has no input option, only three, and its post trim reads the talkback
            // inject block.
            talkbackSelector = new CommandLoader();
            new ConfigTree("TalkbackMeterSourcePostProc", postNames, talkbackSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            new ConfigTree("TalkbackMeterSourcePreFader", preNames, talkbackSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree("TalkbackMeterSourcePostTrim", trimNames, talkbackSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.TalkbackInjectBlock));

            // Matrix options repeat the solo layout under their own names.
            matrixSelector = new CommandLoader();
            new ConfigTree("MatrixMeterSourceInput", inputNames, matrixSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("MatrixMeterSourcePostProc", postNames, matrixSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            new ConfigTree("MatrixMeterSourcePreFader", preNames, matrixSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree("MatrixMeterSourcePostTrim", trimNames, matrixSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.BusTrimBlock));
        }

        /// <summary>
        /// The four channel regularities, dry and DSP forms included, go to the channel loader and
        /// the four aux ones to aux, while stem, master, track bus and mix minus in all their forms
        /// share the bus loader. Talkback, solo and matrix each have a pair. Example:
        /// PerDspDryMaster falls in the bus group, while PerPflBus matches nothing and gets the
        /// fallback loader after an error trace.
        /// </summary>
        public override CommandLoader ExitPackage(AssignerRegularity nameToken)
        {
            CommandLoader selector;
            if (nameToken == AssignerRegularity.PerChan ||
                nameToken == AssignerRegularity.PerDspChan ||
                nameToken == AssignerRegularity.PerDryChan ||
                nameToken == AssignerRegularity.PerDspDryChan)
            {
                selector = channelSelector;
            }
            else if (nameToken == AssignerRegularity.PerAux ||
                     nameToken == AssignerRegularity.PerDspAux ||
                     nameToken == AssignerRegularity.PerDryAux ||
                     nameToken == AssignerRegularity.PerDspDryAux)
            {
                selector = auxSelector;
            }
            else if (nameToken == AssignerRegularity.PerStem ||
                     nameToken == AssignerRegularity.PerDspStem ||
                     nameToken == AssignerRegularity.PerMaster ||
                     nameToken == AssignerRegularity.PerDspMaster ||
                     nameToken == AssignerRegularity.PerDryStem ||
                     nameToken == AssignerRegularity.PerDspDryStem ||
                     nameToken == AssignerRegularity.PerDryMaster ||
                     nameToken == AssignerRegularity.PerDspDryMaster ||
                     nameToken == AssignerRegularity.PerTrackBus ||
                     nameToken == AssignerRegularity.PerDspTrackBus ||
                     nameToken == AssignerRegularity.PerMixMinus ||
                     nameToken == AssignerRegularity.PerDspMixMinus)
            {
                // On Live, master regularities land here and share the bus options, although
                // CommandLoader.DisposeStream groups them with solo and matrix for overload
                // display.
                selector = busSelector;
            }
            else if (nameToken == AssignerRegularity.PerTalkbackChan ||
                     nameToken == AssignerRegularity.PerDspTalkbackChan)
            {
                selector = talkbackSelector;
            }
            else if (nameToken == AssignerRegularity.PerSoloChan ||
                     nameToken == AssignerRegularity.PerDspSoloChan)
            {
                selector = soloSelector;
            }
            else if (nameToken == AssignerRegularity.PerMatrixChan ||
                     nameToken == AssignerRegularity.PerDspMatrixChan)
            {
                selector = matrixSelector;
            }
            else
            {
                TeltanexDesigner.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LiveMeterSourceSelectorStore.GetMeterSourceSelector() doesn't support regularity {0}", nameToken);
                // No option built in these stores targets this loader, so its source stays at its
                // initial site.
                selector = nameInstance;
            }

            return selector;
        }
    }
}
