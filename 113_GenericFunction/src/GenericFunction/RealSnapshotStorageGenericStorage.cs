/*
 * Two snapshot storages for real values that differ only in how they relate the current value to a
 * stored snapshot: ProcessTokenRegistryTree works by ratio and CommandRegistryTree works by
 * difference. SelectPath carries the change between the current value and the snapshot onto a
 * memento. It either updates the memento already held in colorCollection or creates one and hands
 * it to the FileSiteRegistryTree through SortForm. UpdateForm prepares a glide from the current
 * value toward the snapshot, keeps its start, end and step in a private record, and registers this
 * function on the BitmapEditorRegistryTree with a percentage fade. FreeDrive then writes values
 * for a progress value, and a glide only runs after UpdateForm has set the record.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Ratio variant: the snapshot is rescaled by current divided by snapshot, and glides follow a
    /// geometric curve.
    /// </summary>
    public class ProcessTokenRegistryTree : SnapshotStorageGenericStorage
    {
        public ProcessTokenRegistryTree(ToolboxTableRegistryTree urlList, AutoSection cancelInitialized)
            : base(urlList, cancelInitialized)
        {
        }

        /// <summary>
        /// The reference is the snapshot from colorID when there is one, otherwise
        /// GenerateSolution, and the factor is the current value divided by it. With current 6 and
        /// reference 3 the factor is 2, so an existing memento holding 5 becomes 10.
        /// </summary>
        protected override void SelectPath(FileSiteRegistryTree urlList)
        {
            ValueEventArgs incomingAddress = ConnectXmlFile();
            double i_snapValue = colorID == null ? (EnableCondition.GenerateSolution as RealValueEventArgs).RealValue : (colorID.DisconnectSymbol as RealValueEventArgs).RealValue;
            double factor =  (incomingAddress as RealValueEventArgs).RealValue / i_snapValue;
            if (colorCollection != null)
            {
                double newValue = (colorCollection.DisconnectSymbol as RealValueEventArgs).RealValue * factor;
                // Replaces the value of the memento already held, so SortForm is called only when
                // no memento exists yet.
                colorCollection.DisconnectSymbol = new RealValueEventArgs(newValue);
                

                if (outputList.Switch.ShouldTrace(TraceEventType.Verbose))
                   FormatAspect(string.Format("FactorRealSnapshotStorageGenericStorage: Modify: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                       incomingAddress, i_snapValue, colorCollection.DisconnectSymbol));
            }
            else
            {
                double newValue = (EnableCondition.GenerateSolution as RealValueEventArgs).RealValue * factor;
                // The assignment stores the new memento in colorCollection before it is passed to
                // SortForm, so the next SelectPath call takes the update branch.
                urlList.SortForm(colorCollection = new SnapshotGenericStorageMemento(this, new RealValueEventArgs(newValue)));

                if (outputList.Switch.ShouldTrace(TraceEventType.Verbose))
                   FormatAspect(string.Format("FactorRealSnapshotStorageGenericStorage: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                       incomingAddress, i_snapValue, colorCollection.DisconnectSymbol));
            }
        }


        /// <summary>
        /// Glide state written by UpdateForm and read by FreeDrive: the start value, the value
        /// written at the end, and the multiplier applied per unit of progress.
        /// </summary>
        private class StubInvokerRegistryTree
        {
            public double GlideStartValue { get; set; }
            public double GlideEndValue { get; set; }
            public double GlideMultiplier { get; set; }
        }

        /// <summary>
        /// Null when no glide is pending; FreeDrive sets it back to null after writing the end
        /// value.
        /// </summary>
        StubInvokerRegistryTree outputCollectionAndcancelInitialized;

        /// <summary>
        /// urlList is the glide progress: a value below 1 writes an intermediate value, and 1 or
        /// more finishes the glide. Nothing happens when dataEnabledAndcancelInitialized is false
        /// or no glide record is set.
        /// </summary>
        public override void FreeDrive(double urlList)
        {
            if (dataEnabledAndcancelInitialized)
            {
                // Copies the record into a local, so the null check and the reads below use the
                // same object.
                StubInvokerRegistryTree memTriple = outputCollectionAndcancelInitialized;

                if (memTriple != null)
                {
                    if (urlList >= 1.0)
                    {
                        FormatNode(new RealValueEventArgs(memTriple.GlideEndValue));
                        // Clearing the record makes later calls do nothing until UpdateForm sets a
                        // new glide.
                        outputCollectionAndcancelInitialized = null;
                    }
                    else
                    {
                        FormatNode(new RealValueEventArgs(memTriple.GlideStartValue * Math.Pow(memTriple.GlideMultiplier, urlList)));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the glide record from the current and snapshot values and registers this function
        /// on urlList; the values themselves are written later by FreeDrive.
        /// </summary>
        protected override void UpdateForm(BitmapEditorRegistryTree urlList, ActionInvokerRegistryTree cancelInitialized)
        {
            ToolboxTableRegistryTree affector = EnableCondition as ToolboxTableRegistryTree;

            double curValue = ((RealValueEventArgs)ConnectXmlFile()).RealValue;

            double snapValue = colorID != null ? ((RealValueEventArgs)colorID.DisconnectSymbol).RealValue
                                                      : ((RealValueEventArgs)EnableCondition.GenerateSolution).RealValue;

            // Both values are clamped only when at least one of them already lies inside the range
            // from CloseComponent to NavigateIcon. With a range of 0 to 10, current 12 and
            // snapshot 4, the start becomes 10 and the target stays 4. With current 12 and
            // snapshot 15, neither value is in range and both stay unclamped.
            double finalValue = snapValue;
            if ((curValue >= affector.CloseComponent && curValue <= affector.NavigateIcon) ||
                (snapValue >= affector.CloseComponent && snapValue <= affector.NavigateIcon))
            {
                if (curValue < affector.CloseComponent)
                    curValue = affector.CloseComponent;
                else if (curValue > affector.NavigateIcon)
                    curValue = affector.NavigateIcon;

                if (finalValue < affector.CloseComponent)
                    finalValue = affector.CloseComponent;
                else if (finalValue > affector.NavigateIcon)
                    finalValue = affector.NavigateIcon;
            }

            // Geometric glide: FreeDrive sets start * multiplier^t, so t=0 gives the start and t=1
            // gives finalValue. With start 2 and final 8 the multiplier is 4, and t=0.5 gives 4.
            // A zero start has no geometric path, so it holds at zero until the glide ends.
            double multiplier = curValue != 0 ? finalValue / curValue : 1.0;
            // GlideEndValue takes the unclamped snapValue, so the final FreeDrive call writes the
            // snapshot itself, while the intermediate steps aim at the clamped finalValue.
            outputCollectionAndcancelInitialized = new StubInvokerRegistryTree()
            {
                GlideStartValue = curValue,
                GlideEndValue = snapValue,
                GlideMultiplier = multiplier
            };

            if (outputList.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                // Calls ConnectXmlFile again, so the log shows the raw current value next to the
                // clamped glide start.
                FormatAspect(string.Format("OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Multiplier {6}",
                    ((RealValueEventArgs)ConnectXmlFile()).RealValue, affector.CloseComponent, affector.NavigateIcon, curValue, finalValue, snapValue, multiplier));
            }

            if (cancelInitialized == null) // no specific priority was specified, simply use the normal semantics for this function.
                urlList.UnregisterEditor(EnableCondition.GenericAssignerFunction.Regularity, EnableCondition.GenericAssignerFunction.Regular, queryCollection, this, TransitionStyle.PercentageFade);
            else // use the descriptors and priorities provided by the caller of this function.
                urlList.UnregisterEditor(cancelInitialized.DetachBookmark, cancelInitialized.JoinAspect, queryCollection, this, TransitionStyle.PercentageFade);
        }
    }

    /// <summary>
    /// Offset variant: the difference between the current value and the snapshot is added to the
    /// memento, and glides are linear.
    /// </summary>
    public class CommandRegistryTree : SnapshotStorageGenericStorage
    {
        public CommandRegistryTree(ToolboxTableRegistryTree urlList, AutoSection cancelInitialized)
            : base(urlList, cancelInitialized)
        {
        }

        /// <summary>
        /// Uses the same reference as the ratio variant but carries the difference instead. With
        /// current 6 and snapshot 4 the delta is 2, so a memento holding 5 becomes 7, or a new
        /// memento gets GenerateSolution plus 2.
        /// </summary>
        protected override void SelectPath(FileSiteRegistryTree urlList)
        {
            ValueEventArgs incomingAddress = ConnectXmlFile();
            double i_snapValue = colorID == null ? (EnableCondition.GenerateSolution as RealValueEventArgs).RealValue : (colorID.DisconnectSymbol as RealValueEventArgs).RealValue;

            double delta = (incomingAddress as RealValueEventArgs).RealValue - i_snapValue;
            if (colorCollection != null)
            {
                double newValue = (colorCollection.DisconnectSymbol as RealValueEventArgs).RealValue + delta;
                // Updates the memento already held, so SortForm below is reached only when
                // colorCollection is still null.
                colorCollection.DisconnectSymbol = new RealValueEventArgs(newValue);

                if (outputList.Switch.ShouldTrace(TraceEventType.Verbose))
                    FormatAspect(string.Format("OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                        incomingAddress, i_snapValue, colorCollection.DisconnectSymbol));
            }
            else
            {
                double newValue = (EnableCondition.GenerateSolution as RealValueEventArgs).RealValue + delta;
                // Storing the memento in colorCollection here sends later calls to the in-place
                // update branch.
                urlList.SortForm(colorCollection = new SnapshotGenericStorageMemento(this, new RealValueEventArgs(newValue)));

                if (outputList.Switch.ShouldTrace(TraceEventType.Verbose))
                    FormatAspect(string.Format("OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                        incomingAddress, i_snapValue, colorCollection.DisconnectSymbol));
            }
        }

        /// <summary>
        /// Glide state for the linear variant: the start value, the value written at the end, and
        /// the total change from start to target.
        /// </summary>
        private class MemoryCollectionRegistryTree
        {
            public double GlideStartValue { get; set; }
            public double GlideEndValue { get; set; }
            public double GlideDelta { get; set; }
        }

        MemoryCollectionRegistryTree outputCollectionAndcancelInitialized;

        /// <summary>
        /// Linear glide: it writes start plus delta times progress, so with start 10 and delta -6 a
        /// progress of 0.5 writes 7. A progress of 1 or more writes the stored end value and clears
        /// the record.
        /// </summary>
        public override void FreeDrive(double urlList)
        {
            if (dataEnabledAndcancelInitialized)
            {
                MemoryCollectionRegistryTree depth = outputCollectionAndcancelInitialized;

                if (depth != null)
                {
                    if (urlList >= 1.0)
                    {
                        FormatNode(new RealValueEventArgs(depth.GlideEndValue));
                        // After this, FreeDrive does nothing until UpdateForm stores a new record.
                        outputCollectionAndcancelInitialized = null;
                    }
                    else
                    {
                        FormatNode(new RealValueEventArgs(depth.GlideStartValue + depth.GlideDelta * urlList));
                    }
                }
            }
        }

        protected override void UpdateForm(BitmapEditorRegistryTree urlList, ActionInvokerRegistryTree cancelInitialized)
        {
            ToolboxTableRegistryTree affector = EnableCondition as ToolboxTableRegistryTree;

            double curValue = ((RealValueEventArgs)ConnectXmlFile()).RealValue;

            double snapValue = colorID != null ? ((RealValueEventArgs)colorID.DisconnectSymbol).RealValue :
                                ((RealValueEventArgs)EnableCondition.GenerateSolution).RealValue;
            double finalValue = snapValue;

            // Uses the same rule as the ratio variant: clamping to the range from CloseComponent
            // to NavigateIcon happens only if the current value or the snapshot already lies
            // inside it.
            if ((curValue >= affector.CloseComponent && curValue <= affector.NavigateIcon) ||
                (snapValue >= affector.CloseComponent && snapValue <= affector.NavigateIcon))
            {
                if (curValue < affector.CloseComponent)
                    curValue = affector.CloseComponent;
                else if (curValue > affector.NavigateIcon)
                    curValue = affector.NavigateIcon;

                if (finalValue < affector.CloseComponent)
                    finalValue = affector.CloseComponent;
                else if (finalValue > affector.NavigateIcon)
                    finalValue = affector.NavigateIcon;
            }

            // Measured to the clamped finalValue. With start 10 and target 4 the delta is -6, so
            // start plus delta reaches finalValue at a progress of 1, while the finishing write
            // uses snapValue.
            double delta = finalValue - curValue;

            // Replaces any pending glide, so a new UpdateForm call restarts the glide from the
            // current value.
            outputCollectionAndcancelInitialized = new MemoryCollectionRegistryTree()
            {
                GlideStartValue = curValue,
                GlideEndValue = snapValue,
                GlideDelta = delta
            };

            if (outputList.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                // Reads the current value again for the log, so the unclamped value appears next
                // to the clamped glide start.
                FormatAspect(string.Format("OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Delta {6}",
                    ((RealValueEventArgs)ConnectXmlFile()).RealValue, affector.CloseComponent, affector.NavigateIcon, curValue, finalValue, snapValue, delta));
            }

            if (cancelInitialized == null) // no specific priority was specified, simply use the normal semantics for this function.
                urlList.UnregisterEditor(EnableCondition.GenericAssignerFunction.Regularity, EnableCondition.GenericAssignerFunction.Regular, queryCollection, this, TransitionStyle.PercentageFade);
            else // use the descriptors and priorities provided by the caller of this function.
                urlList.UnregisterEditor(cancelInitialized.DetachBookmark, cancelInitialized.JoinAspect, queryCollection, this, TransitionStyle.PercentageFade);
        }
    }
}
