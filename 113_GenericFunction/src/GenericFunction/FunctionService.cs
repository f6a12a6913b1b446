/*
 * Glides a real value from its current value toward a snapshot value by a constant ratio, and
 * rescales stored snapshots by the same kind of ratio. SplitToolbar clamps the start and target
 * into the ExitConfig to UncheckOutline range of ExitDialog, read as an AssistantQueue, and stores
 * them in a BitmapHelper. It then registers this object with a ConnectionStack under a
 * PercentageFade transition. FindBitmap is then called with a progress fraction and emits each
 * step until the glide finishes. PublishDisk scales an existing memento by the current ratio, or
 * creates one and hands it to the SymbolToken.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using SsTrace = PRIRORA.Severity.SeverityTraceSource;


namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Animates a theoretical number X to permutate
    /// by a real (or integer) multiplication factor.
    /// </summary>
    public class FunctionService : SnapshotStorageGenericStorage
    {
        /// <summary>
        /// Pending glide written by SplitToolbar and read by FindBitmap; null when none is pending
        /// or once FindBitmap has reached progress 1.0.
        /// </summary>
        private BitmapHelper lineDisposedAndsyncObjectCache;
        public FunctionService(AssistantQueue nextPropStore, AutoSection syncObjectCache) : base(nextPropStore, syncObjectCache) { }

        /// <summary>
        /// The reference value is childKeywords' DeployWindow when that is set, and otherwise
        /// ExitDialog's DisposeOptions. Example: reference 4 and current 6 give a factor of 1.5, so
        /// a stored snapshot of 10 becomes 15.
        /// </summary>
        protected override void PublishDisk(SymbolToken nextPropStore)
        {
            ValueEventArgs currentVal = SearchPlugin();
            double origStart = childKeywords == null ?
                ((RealValueEventArgs)this.ExitDialog.DisposeOptions).RealValue :
                ((RealValueEventArgs)childKeywords.DeployWindow).RealValue;

            // modification = end / start (because we're multiplying)
            double modification = ((RealValueEventArgs)currentVal).RealValue / origStart;
            // An existing memento is scaled in place; without one, a new memento is built from
            // DisposeOptions times the same factor and passed to the SymbolToken through
            // DisableWindow.
            if (timerInitialized != null)
            {
                double newVal = ((RealValueEventArgs)timerInitialized.DeployWindow).RealValue * modification;
                timerInitialized.DeployWindow = new RealValueEventArgs(newVal);
                if (keywordsMap.Switch.ShouldTrace(TraceEventType.Verbose))
                    DisconnectCondition(String.Format("FactorRealSnapshotStorageGenericStorage: Modify: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                        currentVal, origStart, timerInitialized.DeployWindow));
            }
            else
            {
                double newVal = ((RealValueEventArgs)this.ExitDialog.DisposeOptions).RealValue * modification;
                timerInitialized = new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento(this, new RealValueEventArgs(newVal));
                nextPropStore.DisableWindow(timerInitialized);
                if (keywordsMap.Switch.ShouldTrace(TraceEventType.Verbose))
                    DisconnectCondition(String.Format("FactorRealSnapshotStorageGenericStorage: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                        currentVal, origStart, timerInitialized.DeployWindow));
            }
        }

        /// <summary>
        /// Acts only while parentManagerAndsyncObjectCache is set and a glide is pending.
        /// </summary>
        public override void FindBitmap(double nextPropStore)
        {
            if (parentManagerAndsyncObjectCache)
            {
                BitmapHelper h = lineDisposedAndsyncObjectCache;
                if (h == null) return;
                // At 1.0 or beyond, the unclamped snapshot value is emitted exactly and the glide
                // is dropped, so later calls return early until SplitToolbar builds a new one.
                if (nextPropStore >= 1.0)
                {
                    PrintContext(new RealValueEventArgs(h.GlideEndValue));
                    lineDisposedAndsyncObjectCache = null;
                }
                else
                {
                    // Geometric step: with start 2 and multiplier 4, progress 0.5 gives 2 × 4^0.5
                    // = 4.
                    PrintContext(new RealValueEventArgs(h.GlideStartValue * Math.Pow(h.GlideMultiplier, nextPropStore)));
                }
            }
        }
        
        protected override void SplitToolbar(ConnectionStack nextPropStore, DiskAttribute syncObjectCache)
        {
            AssistantQueue ss = ExitDialog as AssistantQueue;
            double current = ((RealValueEventArgs)SearchPlugin()).RealValue;
            double snapshot = childKeywords != null ?
                ((RealValueEventArgs)childKeywords.DeployWindow).RealValue : ((RealValueEventArgs)ExitDialog.DisposeOptions).RealValue;
            // Both values are clamped only when current or snapshot already lies inside the range;
            // when both lie outside it, both are used unclamped.
            double startValueToUse = snapshot;

            // Nothing gets strenched from our glide range.

            if ((current >= ss.ExitConfig && current <= ss.UncheckOutline) ||
                (snapshot >= ss.ExitConfig && snapshot <= ss.UncheckOutline) )
            {
                if (current < ss.ExitConfig)
                    current = ss.ExitConfig;
                else if (current > ss.UncheckOutline)
                    current = ss.UncheckOutline;

                if (startValueToUse < ss.ExitConfig)
                    startValueToUse = ss.ExitConfig;
                else if (startValueToUse > ss.UncheckOutline)
                    startValueToUse = ss.UncheckOutline;
            }

            // Calculate difference
            double difference = startValueToUse / current;
            // The end value keeps the unclamped snapshot while the multiplier aims at the clamped
            // target. With range 0 to 10, current 2 and snapshot 12, the multiplier is 5: progress
            // near 1 approaches 10, and progress 1.0 emits 12.
            lineDisposedAndsyncObjectCache = new BitmapHelper
            {
                GlideStartValue = current,
                GlideEndValue = snapshot,
                GlideMultiplier = difference
            };

            if (keywordsMap.Switch.ShouldTrace(TraceEventType.Verbose))
                DisconnectCondition(String.Format("OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Multiplier {6}",
                    ((RealValueEventArgs)this.SearchPlugin()).RealValue,
                    ss.ExitConfig,
                    ss.UncheckOutline,
                    current,
                    startValueToUse,
                    snapshot,
                    difference
                    ));

            // Without a DiskAttribute, the Regularity and Regular come from ExitDialog's
            // GenericAssignerFunction; otherwise they come from the attribute.
            if (syncObjectCache == null)
                nextPropStore.PrintStub(
                        this.ExitDialog.GenericAssignerFunction.Regularity, this.ExitDialog.GenericAssignerFunction.Regular,
                        childLine, this, TransitionStyle.PercentageFade);
            else
                nextPropStore.PrintStub(syncObjectCache.SearchPartition, syncObjectCache.DeployIcon, childLine, this, TransitionStyle.PercentageFade);
        }

        #region BitmapHelper
        /// <summary>
        /// Holds the start, end and multiplier of one pending glide.
        /// </summary>
        private class BitmapHelper
        {
            private double nextPropStore;
            public double GlideStartValue
            {
                get { return nextPropStore; }
                set { nextPropStore = value; }
            }

            private double syncObjectCache;
            public double GlideEndValue
            {
                get { return syncObjectCache; }
                set { syncObjectCache = value; }
            }

            private double activeManager;
            public double GlideMultiplier
            {
                get { return activeManager; }
                set { activeManager = value; }
            }
        }
        #endregion
    }
}
