using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
	/// <summary>
	/// Validates a requested reordering of display positions before the generic function applies
	/// it.
	/// </summary>
	class DriveLayout : GenericAssignerFunction
	{
		#region private data members

		private readonly QueueSet queueSet;

		#endregion

		#region constructor

		public DriveLayout(string name, AssignerRegularity regularity, int regular,
			int index, string legend, QueueSet linkedQueueSet)
			: base(name, regularity, regular, index,
				DisplayAs.DisplayQueueRouting, new[]{legend}, linkedQueueSet, displayUnits: DisplayUnits.None)
		{
			PriroraAssert.Assert(linkedQueueSet != null);
			queueSet = linkedQueueSet;
		}
		#endregion

		#region GenericAssignerFunction overrides

		/// <summary>
		/// Returns the request unchanged; only ignoreAction decides whether it is applied.
		/// </summary>
		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
			ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			// Initialise to 'allow the action'
			ignoreAction = false;

			// Line below is a defensive test.
			PathDisplayNumMapValueEventArgs args = linkedRawInputVal as PathDisplayNumMapValueEventArgs;
			if (args == null)
			{
				MethodLoader.Trace.TraceEvent(TraceEventType.Error, 0, "AssignerAction: linkedRawInputVal is not a PathDisplayNumMapValueEventArgs");

				// Variable was not of the expected type, so we don't want anything to happen.
				ignoreAction = true;
			}
			else
			{
				// Line below checks whether the imminent change of display positions makes sense.
				if (args.DisplayNumMap.Count != queueSet.ToggleTemplate.ConnectNode)
				{
					MethodLoader.Trace.TraceEvent(TraceEventType.Error, 0, "Requested Map has wrong number of elements: {0}", args.DisplayNumMap.Count);

					// This means the change is not allowed.
					ignoreAction = true;
				}

				// Check for duplications embedded in the new display number map.
				if (PathDisplayNumMapValueEventArgs.MapContainsDuplicates(args.DisplayNumMap))
				{
					MethodLoader.Trace.TraceEvent(TraceEventType.Error, 0, "Requested map contains duplicate display numbers for {0}.", Regularity);

					// This means the change is not allowed.
					ignoreAction = true;
				}
			}

			return args;
		}
        #endregion
    }
}
