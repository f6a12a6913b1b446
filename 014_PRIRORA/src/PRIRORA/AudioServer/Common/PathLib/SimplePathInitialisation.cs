/*
 * Builds and stores the audio paths for a list of regularities, then initialises their formats.
 * The constructor registers its own path store. BuildPaths fills that store with one path per
 * regular from the derived BuildPath and fires each regularity's created callbacks as soon as that
 * regularity is done. Only after every listed regularity exists does it apply the latest format,
 * with the Init change type, to each path whose format block implements IAppliesPathFormat.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using System.Collections.Generic;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public abstract class SimplePathInitialisation : PathBuilder
    {
        protected abstract Path BuildPath(AssignerRegularity regularity, int regular);

        protected SimplePathStore WritablePathStore { get; }

        /// <summary>
        /// Hides the base Instance; the as-cast yields null when the single instance is not a
        /// SimplePathInitialisation.
        /// </summary>
        public new static SimplePathInitialisation Instance => SingleInstance as SimplePathInitialisation;

        protected SimplePathInitialisation()
        {
            RegisterPathStore(WritablePathStore = new SimplePathStore());
        }

        protected void BuildPaths(IReadOnlyList<AssignerRegularity> pathRegularities, InitTimer initTimer = null)
        {
            foreach (var curRegularity in pathRegularities)
            {
                InitTimer.Init(initTimer, $"Creating {curRegularity} Paths", () =>
                {
                    foreach (var curRegular in AssignerRegularityHelper.AllRegulars(curRegularity))
                        WritablePathStore.StorePath(BuildPath(curRegularity, curRegular));
                });

                // Runs per regularity, after its paths are stored and before the next regularity
                // in the list is built.
                CallRegularityCreatedCallbacks(curRegularity);
            }

            InitTimer.Init(initTimer, "Formatting Paths", () =>
            {
                // Do format init now all paths have been created.
                foreach (var curRegularity in pathRegularities)
                {
                    foreach (var curRegular in AssignerRegularityHelper.AllRegulars(curRegularity))
                    {
                        if (WritablePathStore.FindPath(curRegularity, curRegular).GetProcessingBlock
                            (Path.ProcessingBlockType.FormatBlock)
                            is IAppliesPathFormat appliesFormat)
                        {
                            appliesFormat.ApplyLatestFormat(AudioUtils.FormatChangeType.Init);
                        }
                    }
                }
            });
        }
    }
}
