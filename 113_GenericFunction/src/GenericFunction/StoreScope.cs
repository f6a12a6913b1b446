/// Scalling function. StoreScope for all registry properties. Scalling by literal multiplier
/// <summary>
/// class name: FactorRealSnapshotStorageGenericStorage
/// description: Scalling function. Factor for all registry properties. Scalling by literal multiplier
/// </summary>
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


using PRIRORA.AssignerLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Applies a multiplicative factor. JoinActivity scales a stored snapshot value by the ratio of
    /// two readings, while ReduceToolbox and ShowToolbox compute and play a geometric glide toward
    /// a target value.
    /// </summary>
    public class StoreScope : SnapshotStorageGenericStorage
	{
		/// <summary>
		/// lowCache holds the glide start, temp the final value and distance the ratio from start
		/// to clamped end; ReduceToolbox sets all three, so it must run before ShowToolbox reads
		/// them.
		/// </summary>
		double lowCache, temp, distance;
        // Constructors
       public StoreScope(StoreProvider scope, AutoSection region) : base(scope, region){}

       protected override void JoinActivity(QueueLayout activeMin)
       {
                                                ValueEventArgs increments = PrintOutline();
                                                // The reference reading is colorID's ViewIcon if
                                                // colorID is set, else EditDatabase.ReduceComponent.
                                                double currentValue = (colorID == null) ? (EditDatabase.ReduceComponent as RealValueEventArgs).RealValue: (colorID.ViewIcon as RealValueEventArgs).RealValue;
                                                // This is the ratio of the incoming value to the
                                                // current one, e.g. 6 over 4 gives 1.5; a current
                                                // value of 0 makes this double division yield
                                                // infinity or NaN rather than throw.
                                                double valueFactor = (increments as RealValueEventArgs).RealValue / currentValue;

                                                // An existing memento is rescaled in place, so
                                                // factors from successive calls multiply together,
                                                // e.g. 10 becomes 15 after a 1.5 factor and 22.5
                                                // after a second one.
                                                if (previousNode != null)
                                                {  
                                                    double factoredValue = (previousNode.ViewIcon as RealValueEventArgs).RealValue * valueFactor;
                                                    previousNode.ViewIcon = new RealValueEventArgs(factoredValue);
                                                    // If knob is turned to 170% of max, valueFactor = 1.7
                                                    if (reasonPosition.Switch.ShouldTrace(TraceEventType.Verbose))
                                                    {
                                                        DisconnectMenu(string.Format("FactorRealSnapshotStorageGenericStorage: Modify: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                                                            increments,
                                                            currentValue,
                                                            previousNode.ViewIcon));
                                                    }
                                                    
                                                }
                                                else
                                                {
                                                    double factoredValue = (EditDatabase.ReduceComponent as RealValueEventArgs).RealValue * valueFactor;
                                                    // The first call creates the memento from
                                                    // ReduceComponent times the factor, stores it in
                                                    // previousNode and hands it to DisableNode, so later
                                                    // calls take the branch above.
                                                    activeMin.DisableNode(previousNode = new SnapshotGenericStorageMemento(this, new RealValueEventArgs(factoredValue)));
                                                    
                                                    // Factor: Adding
                                                    if (reasonPosition.Switch.ShouldTrace(TraceEventType.Verbose))
                                                    {
                                                        DisconnectMenu(string.Format("FactorRealSnapshotStorageGenericStorage: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",
                                                            increments,
                                                            currentValue,
                                                            previousNode.ViewIcon));
                                                    }
                                                }
       }

       public override void ShowToolbox(double scanTask)
       {
								// Nothing is written unless keywordsList is true.
								if(keywordsList)
								{
									// Progress of 1.0 or more settles on the unclamped temp; below
									// that, lowCache times distance to the power scanTask moves by
									// equal ratios, e.g. lowCache 2, distance 4 and scanTask 0.5
									// give 4.
									if (scanTask >= 1.0)
									{
										// Final Step, settle
										RebuildBuilder(new RealValueEventArgs(temp));
									}
									else
									{
                                        // Glide to new value
										RebuildBuilder(new RealValueEventArgs(lowCache  * Math.Pow(distance,scanTask)));
									}
								}
       }

       
		protected override void ReduceToolbox(ViewSettings  scheduleMetric, RegistryContext frameRect)
		{
            StoreProvider limitMapData = EditDatabase as StoreProvider;

            // The start comes from PrintOutline, and the target comes from the same
            // colorID-or-ReduceComponent choice as in JoinActivity.
            lowCache = (PrintOutline() as RealValueEventArgs).RealValue;
            temp = colorID != null ? (colorID.ViewIcon as RealValueEventArgs).RealValue : (EditDatabase.ReduceComponent as RealValueEventArgs).RealValue;
            double maxCheck = temp;

            // compares to see which value is lower or higher and records those values
            if (lowCache >= limitMapData.ListFunction && lowCache <= limitMapData.PrintSelection || temp >= limitMapData.ListFunction && temp <= limitMapData.PrintSelection)
            {
                // Both lowCache and maxCheck are pulled into ListFunction..PrintSelection only if
                // the start or the target was inside it; temp stays unclamped, so the glide end
                // and the final settle value can differ.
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
								
								// A clamped end of 8 and a start of 2 give a ratio of 4; a start
								// of 0 gives infinity or NaN here, and a negative ratio makes
								// Math.Pow return NaN for fractional progress.
								distance = maxCheck / lowCache;

				if (reasonPosition.Switch.ShouldTrace(TraceEventType.Verbose))
				{
					DisconnectMenu(string.Format("OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Multiplier {6}",
																								(PrintOutline() as RealValueEventArgs).RealValue,
																								limitMapData.ListFunction,
																								limitMapData.PrintSelection,
																								lowCache,
																								maxCheck,
																								temp,
																								distance));
				}
				
								// A null frameRect takes its timing values from the assigner
								// function's Regularity and Regular, otherwise from frameRect's
								// DetachMenu and SearchServer; both paths pass nextWrapper, this
								// instance and PercentageFade to OrderDisk.
								if(frameRect == null)
								{
                                    scheduleMetric.OrderDisk(((AssignableFunction)EditDatabase.GenericAssignerFunction).Regularity, ((AssignableFunction)EditDatabase.GenericAssignerFunction).Regular, nextWrapper, this, TransitionStyle.PercentageFade);
								}
								else
								{
								    scheduleMetric.OrderDisk(frameRect.DetachMenu, frameRect.SearchServer, nextWrapper, this, TransitionStyle.PercentageFade);
								}
								
		}
    }
}
