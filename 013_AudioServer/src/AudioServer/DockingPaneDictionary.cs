/*
 * Exposes a hertz knob on a logarithmic scale and keeps a PartitionToken informed of whether the
 * knob's value lies outside a raw low/high range. Either base limit can be replaced through the
 * ProcessingBlockUtils flat-frequency helpers, but the range check always uses the raw values
 * passed in. The constructor and every hardware update run CheckDeployment, which calls
 * BatchBuildActivity only when its result differs from the token's RebuildStub. Each update then
 * calls BatchBuildQueue.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Platform;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.Routers.Remote;

namespace AudioServer
{
    class DockingPaneDictionary : RealGenericFunction
    {
        private static readonly string[] NoLegends = new string[] { "Freq" };
        private static readonly FormattedLegendCache freqFormatter = new FormattedLegendCache(new string[] { "Freq", "Freq{0}", "Freq {0}" });
        PartitionToken messageMapAndparentLock;
        double outputPositionAndparentLock;
        double syncObjectPositionAndparentLock;

        /// <summary>
        /// When logCache is set, the base low limit becomes GetLowFlatFreq(timerDisposed) and the
        /// raw timerDisposed fills the fourth base slot; otherwise that slot is NaN. currentCaption
        /// does the same for the high side with rootCategory.
        /// </summary>
        public DockingPaneDictionary(string activeSession,
                AssignerRegularity parentLock,
                int optionsCache,
                int managerCollection,
                string valuesPosition,
                RealValueEventArgs firstPath,
                double timerDisposed,
                double rootCategory,
                PartitionToken nameCount,
                bool logCache,
                bool currentCaption,
                double propStoreList = 1.0)
            : base(firstPath, logCache ? ProcessingBlockUtils.GetLowFlatFreq(timerDisposed) : timerDisposed,
                  currentCaption ? ProcessingBlockUtils.GetHighFlatFreq(rootCategory) : rootCategory,
                  logCache ? timerDisposed : double.NaN,
                  currentCaption ? rootCategory : double.NaN
                )
        {
            outputPositionAndparentLock = timerDisposed;
            syncObjectPositionAndparentLock = rootCategory;
            // A null or empty name yields the single legend "Freq"; otherwise the formatter builds
            // the legends from the name.
            string[] legends = string.IsNullOrEmpty(valuesPosition) ? NoLegends : DockingPaneDictionary.freqFormatter.GetLegends(new object[] { valuesPosition });
            SetFunctions(
                new KnobGenericAssignerFunction(
                    activeSession,
                    parentLock,
                    optionsCache,
                    managerCollection,
                    DisplayAs.Hz,
                    legends,
                    this,
                    false,
                    ScaleType.Logarithmic,
                    double.NaN,
                    double.NaN,
                    propStoreList
                ),
                new FactorRealSnapshotStorageGenericStorage(
                    this,
                    nameCount.ListMemory.AutoSection
                ),
                new FactorRelativeMasterSlaveGenericGrouping(
                    this
                )
            );
            messageMapAndparentLock = nameCount;
            // This call must follow the assignment above, because CheckDeployment dereferences the
            // token.
            CheckDeployment(false);
        }

        private void CheckDeployment(bool activeSession)
        {
            // Example with a raw range of 20 to 20000: a value of 15 gives outOfRange true, so if
            // RebuildStub returns false, BatchBuildActivity(true, activeSession) runs. A value of
            // 1000 with RebuildStub false makes no call.
            bool outOfRange = (base.CurrentRealValue.RealValue < outputPositionAndparentLock) || (base.CurrentRealValue.RealValue > syncObjectPositionAndparentLock);
            if (outOfRange != messageMapAndparentLock.RebuildStub())
            {
                messageMapAndparentLock.BatchBuildActivity(outOfRange, activeSession);
            }
        }

        override protected void UpdateHardware()
        {
            CheckDeployment(false);
            messageMapAndparentLock.BatchBuildQueue();
        }
    }
}
