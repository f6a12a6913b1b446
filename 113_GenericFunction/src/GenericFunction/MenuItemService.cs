/*
 * Glides a real value linearly from its current value toward a snapshot value, and shifts stored
 * snapshots by an offset. SplitToolbar clamps the start and target into the ExitConfig to
 * UncheckOutline range of ExitDialog, read as an AssistantQueue, and stores them with their
 * difference in a VectorTree. It then registers this object with a ConnectionStack under a
 * PercentageFade transition. FindBitmap then receives a progress fraction and emits each
 * interpolated value until the glide finishes. PublishDisk adds the offset to an existing memento
 * or creates one for the SymbolToken.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using SsTrace = PRIRORA.Severity.SeverityTraceSource;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Accomplishes presentation and animates it using a linear
    /// interpolation of the start and end <see cref="RealValueEventArgs"/> values.
    /// </summary>
    public class MenuItemService : SnapshotStorageGenericStorage
    {
        /// <summary>
        /// Pending glide written by SplitToolbar and read by FindBitmap; null when none is pending
        /// or once progress 1.0 has been reached.
        /// </summary>
        private VectorTree lineDisposedAndsyncObjectCache;

        public MenuItemService(AssistantQueue nextPropStore, AutoSection syncObjectCache) : base(nextPropStore, syncObjectCache) { }

        /// <summary>
        /// The reference is childKeywords' DeployWindow when set, and otherwise ExitDialog's
        /// DisposeOptions. Example: reference 4 and current 6 give an offset of 2, so a stored
        /// snapshot of 10 becomes 12.
        /// </summary>
        protected override void PublishDisk(SymbolToken nextPropStore)
        {
            ValueEventArgs currentVal = SearchPlugin();
            double origStart = childKeywords == null?
                ((RealValueEventArgs)this.ExitDialog.DisposeOptions).RealValue :
                ((RealValueEventArgs)childKeywords.DeployWindow).RealValue;

            // modification = end - start (because we're adding)
            double modification = ((RealValueEventArgs)currentVal).RealValue - origStart;
            // An existing memento is shifted in place; without one, a new memento is built from
            // DisposeOptions plus the offset and handed to the SymbolToken through DisableWindow.
            if (timerInitialized != null)
            {
                double newVal = ((RealValueEventArgs)timerInitialized.DeployWindow).RealValue + modification;
                timerInitialized.DeployWindow = new RealValueEventArgs(newVal);
                if (keywordsMap.Switch.ShouldTrace(TraceEventType.Verbose))
                    DisconnectCondition(String.Format("OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                        currentVal, origStart, timerInitialized.DeployWindow));
            }
            else
            {
                double newVal = ((RealValueEventArgs)this.ExitDialog.DisposeOptions).RealValue + modification;
                timerInitialized = new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento(this, new RealValueEventArgs(newVal));
                nextPropStore.DisableWindow(timerInitialized);
                if (keywordsMap.Switch.ShouldTrace(TraceEventType.Verbose))
                    DisconnectCondition(String.Format("OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",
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
                VectorTree h = lineDisposedAndsyncObjectCache;
                if (h == null) return;
                // At 1.0 or beyond, the unclamped snapshot is emitted exactly and the glide is
                // cleared, so further calls return early.
                if (nextPropStore >= 1.0)
                {
                    PrintContext(new RealValueEventArgs(h.GlideEndValue));
                    lineDisposedAndsyncObjectCache = null;
                }
                else
                {
                    // Linear step: with start 2 and delta 6, progress 0.5 gives 2 + 6 × 0.5 = 5.
                    PrintContext(new RealValueEventArgs(h.GlideStartValue + h.GlideDelta * nextPropStore));
                }
            }
        }

        protected override void SplitToolbar(ConnectionStack nextPropStore, DiskAttribute syncObjectCache)
        {
            AssistantQueue ss = ExitDialog as AssistantQueue;
            double current = ((RealValueEventArgs)SearchPlugin()).RealValue;
            double snapshot = childKeywords != null ? 
                ((RealValueEventArgs)childKeywords.DeployWindow).RealValue : ((RealValueEventArgs)ExitDialog.DisposeOptions).RealValue;
            // Clamping applies only when current or snapshot already lies within the range; if
            // both lie outside it, both stay unclamped.
            double startValueToUse = snapshot;
            if ( (current >= ss.ExitConfig && current <= ss.UncheckOutline) ||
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
            double difference = startValueToUse - current;

            // The delta aims at the clamped target, but the end value is the raw snapshot. With
            // range 0 to 10, current 2 and snapshot 12, the delta is 8, so values approach 10 and
            // then jump to 12 at progress 1.0.
            lineDisposedAndsyncObjectCache = new VectorTree
            {
                GlideStartValue = current,
                GlideEndValue = snapshot,
                GlideDelta = difference
            };

            if (keywordsMap.Switch.ShouldTrace(TraceEventType.Verbose))
                DisconnectCondition(String.Format("OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Delta {6}",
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
                        childLine,  this, TransitionStyle.PercentageFade);
            else
                nextPropStore.PrintStub(syncObjectCache.SearchPartition, syncObjectCache.DeployIcon, childLine, this, TransitionStyle.PercentageFade);
        }

        /// <summary>
        /// Holds the start, end and delta of one pending glide.
        /// </summary>
        private class VectorTree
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
            public double GlideDelta
            {
                get { return activeManager; }
                set { activeManager = value; }
            }
        }
    }
}
