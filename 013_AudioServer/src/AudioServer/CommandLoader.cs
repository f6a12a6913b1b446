/*
 * Keeps the meter source currently selected for one kind of strip, and picks, once per process,
 * the store of such loaders for the running product family. The source starts as an assigned site
 * on the invalid block. DeployCommand swaps it under syncObject and raises activeNames, while
 * DisposeGroup reads it under the same lock. The IntercancelSet handed out by QuoteActivity is the
 * one every option built on this loader receives.
 */
using System;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class CommandLoader
    {
        /// <summary>
        /// The event that gets raised when the meter source changes
        /// </summary>
        public event Action activeNames;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandLoader()
        {
            // Created once per loader so that every option that reads QuoteActivity joins the same
            // set.
            intercancelSet = new IntercancelSet(false);
            meterSource = new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock);
        }

        /// <summary>
        /// Runs once before the type is first used, so BatchBuildEmulator always returns the same
        /// store. For a family that is neither Live nor Broadcast, it falls back to the base store,
        /// whose lookup asserts and returns its default loader, and it asserts here as well.
        /// </summary>
        static CommandLoader()
        {
            if (Options.Options.IsLiveFamily)
            {
                selectorStore = new ResourceConverter();
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                selectorStore = new SymbolSite();
            }
            else
            {
                selectorStore = new SymbolFactory();
                PriroraAssert.Assert(false);
            }
        }

        /// <summary>
        /// For the Live family, channel regularities show overload only when the source equals the
        /// enum's default value, the master, solo and matrix group shows it only when the source is
        /// Assigned, and any other regularity never shows it. Broadcast always shows overload, and
        /// an unknown family also gets OverloadDisplay but asserts. Example: PerSoloChan with
        /// Assigned gives OverloadDisplay, and with any other value gives NoOverloadDisplay.
        /// </summary>
        public static MeterOverloadDisplayMode DisposeStream(AssignerRegularity nameToken, TreeNodeSite.ViewDesigner reasonCount)
        {
            MeterOverloadDisplayMode mode;
            if (Options.Options.IsLiveFamily)
            {
                switch (nameToken)
                {
                    case AssignerRegularity.PerChan:
                    case AssignerRegularity.PerDspChan:
                    case AssignerRegularity.PerDryChan:
                    case AssignerRegularity.PerDspDryChan:
                        mode = (reasonCount == default(TreeNodeSite.ViewDesigner)) ? MeterOverloadDisplayMode.OverloadDisplay : MeterOverloadDisplayMode.NoOverloadDisplay;
                        break;
                    case AssignerRegularity.PerMaster:
                    case AssignerRegularity.PerDspMaster:
                    case AssignerRegularity.PerDryMaster:
                    case AssignerRegularity.PerDspDryMaster:
                    case AssignerRegularity.PerSoloChan:
                    case AssignerRegularity.PerDspSoloChan:
                    case AssignerRegularity.PerMatrixChan:
                    case AssignerRegularity.PerDspMatrixChan:
                        {
                            mode = ((reasonCount == TreeNodeSite.ViewDesigner.Assigned) ? MeterOverloadDisplayMode.OverloadDisplay : MeterOverloadDisplayMode.NoOverloadDisplay);
                            break;
                        }
                    default:
                        mode = MeterOverloadDisplayMode.NoOverloadDisplay;
                        break;
                }
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                mode = MeterOverloadDisplayMode.OverloadDisplay;
            }
            else
            {
                mode = MeterOverloadDisplayMode.OverloadDisplay;
                PriroraAssert.Assert(false, "MeterSourceSelector.GetMeterOverloadDisplayMode(): Add case for current product family");
            }
            return mode;
        }

        public TreeNodeSite DisposeGroup
        {
            get
            {
                TreeNodeSite source;
                lock (syncObject)
                {
                    source = meterSource;
                }
                return source;
            }
        }

        public static SymbolFactory BatchBuildEmulator()
        {
            return selectorStore;
        }

        public IntercancelSet QuoteActivity
        {
            get
            {
                return intercancelSet;
            }
        }

        /// <summary>
        /// The event is raised on every call, even when the same site is passed again, and it fires
        /// after the lock is released so handlers never run while syncObject is held.
        /// </summary>
        public void DeployCommand(TreeNodeSite nameToken)
        {
            lock (syncObject)
            {
                meterSource = nameToken;
            }

            activeNames?.Invoke();
        }

        private readonly object syncObject = new object();
        private TreeNodeSite meterSource;
        private static readonly SymbolFactory selectorStore;
        private readonly IntercancelSet intercancelSet;
    }
}
