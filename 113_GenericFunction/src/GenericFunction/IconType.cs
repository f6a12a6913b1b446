/// Offset function. IconType for all registry properties. Offset by ADDITION
/// <summary>
/// class name: OffsetRealSnapshotStorageGenericStorage
/// description: Offset function. Offset for all registry properties
/// </summary>
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using PRIRORA.AssignerLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Applies an additive offset. JoinActivity shifts a stored snapshot value by the difference
    /// between two readings, while ReduceToolbox and ShowToolbox compute and play a linear glide
    /// toward a target value.
    /// </summary>
    public class IconType : SnapshotStorageGenericStorage
    {
        /// <summary>
        /// Glide state that only ReduceToolbox writes and ShowToolbox reads: lowCache is the start
        /// value, temp the final value and titleData the span added over the glide.
        /// </summary>
        double lowCache, temp, titleData;

        // Constructors
        public IconType(StoreProvider session, AutoSection section) : base(session, section) { }

        protected override void JoinActivity(QueueLayout objective)
        {
            ValueEventArgs increments = PrintOutline();

            // The reference value comes from colorID's ViewIcon when colorID is set, otherwise
            // from EditDatabase.ReduceComponent; ReduceToolbox makes the same choice for temp.
            double currentValue = (colorID == null) ? (EditDatabase.ReduceComponent as RealValueEventArgs).RealValue : (colorID.ViewIcon as RealValueEventArgs).RealValue;
            // For example, an incoming 7 against a current 5 gives a delta of 2, which is then
            // added to whichever stored value the branches below update.
            double valueDelta = (increments as RealValueEventArgs).RealValue - currentValue;

            // Once previousNode exists it is edited in place, so repeated calls add their deltas
            // to the same memento instead of creating new ones.
            if (previousNode != null)
            {
                double offsetedValue = (previousNode.ViewIcon as RealValueEventArgs).RealValue + valueDelta;
                previousNode.ViewIcon = new RealValueEventArgs(offsetedValue);

                if (reasonPosition.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    DisconnectMenu(string.Format("OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                        increments,
                        currentValue,
                        previousNode.ViewIcon));
                }
            }
            else
            {
                double offsetedValue = (EditDatabase.ReduceComponent as RealValueEventArgs).RealValue + valueDelta;
                // The first call builds the memento from ReduceComponent plus the delta, keeps it
                // in previousNode and passes it to DisableNode, so later calls take the branch
                // above.
                objective.DisableNode(previousNode = new SnapshotGenericStorageMemento(this, new RealValueEventArgs(offsetedValue)));
                
            if (reasonPosition.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                DisconnectMenu(string.Format("OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                    increments,
                    currentValue,
                    previousNode.ViewIcon));
            }
            }
        }
        public override void ShowToolbox(double scanTask)
        {
            if (keywordsList)
            {
                // Any scanTask of 1.0 or more lands exactly on temp; below that the value moves
                // linearly, e.g. lowCache 2, titleData 6 and scanTask 0.25 give 3.5.
                if (scanTask >= 1.0)
                {
                    // Final Step, settle
                    RebuildBuilder(new RealValueEventArgs(temp));
                }
                else
                {
                    // Glide to new value
                    RebuildBuilder(new RealValueEventArgs(lowCache + titleData * scanTask));
                }
            }
        }
        protected override void ReduceToolbox(ViewSettings scheduleMetric, RegistryContext frameRect)
        {

            StoreProvider limitMapData = EditDatabase as StoreProvider;

            // Clamping applies only when the start value or the target lies within
            // ListFunction..PrintSelection; when both lie outside, the raw values are kept.
            lowCache = (PrintOutline() as RealValueEventArgs).RealValue;
            temp = colorID != null ? (colorID.ViewIcon as RealValueEventArgs).RealValue : (EditDatabase.ReduceComponent as RealValueEventArgs).RealValue;
            double maxCheck = temp;

            // compares to see which value is lower or higher and records those values
            if (lowCache >= limitMapData.ListFunction && lowCache <= limitMapData.PrintSelection || temp >= limitMapData.ListFunction && temp <= limitMapData.PrintSelection)
            {
                // Only lowCache and maxCheck are clamped, not temp: with limits 0..10, start 12
                // and target 5, the glide runs from 10 toward 5.
                if (lowCache < limitMapData.ListFunction)
                {
                    lowCache = limitMapData.ListFunction;
                }
                else if (lowCache > limitMapData.PrintSelection)
                {
                    lowCache = limitMapData.PrintSelection;
                }

                if (maxCheck < limitMapData.ListFunction)
                {
                    maxCheck = limitMapData.ListFunction;
                }
                else if (maxCheck > limitMapData.PrintSelection)
                {
                    maxCheck = limitMapData.PrintSelection;
                }
            }

            // titleData is negative when the clamped end is below the start, which makes
            // ShowToolbox glide downward.
            titleData = maxCheck - lowCache;
            

            
            if (reasonPosition.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                DisconnectMenu(string.Format("OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Delta {6}",
                    (PrintOutline() as RealValueEventArgs).RealValue,
                    limitMapData.ListFunction,
                    limitMapData.PrintSelection,
                    lowCache,
                    maxCheck,
                    temp,
                    titleData));
            }
            // Without a frameRect the timing comes from the assigner function's Regularity and
            // Regular; otherwise frameRect's DetachMenu and SearchServer are used, with the same
            // nextWrapper, this instance and PercentageFade style.
            if (frameRect == null)
            {
                // Repeater
                scheduleMetric.OrderDisk(((AssignableFunction)EditDatabase.GenericAssignerFunction).Regularity, ((AssignableFunction)EditDatabase.GenericAssignerFunction).Regular, nextWrapper, this, TransitionStyle.PercentageFade);
            }
            else
            {
                // Spawned
                scheduleMetric.OrderDisk(frameRect.DetachMenu, frameRect.SearchServer, nextWrapper, this, TransitionStyle.PercentageFade);
            }
        }

    }
}
