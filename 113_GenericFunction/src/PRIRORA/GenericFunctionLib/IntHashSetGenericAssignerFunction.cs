/*
 * Assigner for integer hash-set values. AssignerAction accepts only IntHashSetValueEventArgs and
 * returns a new IntHashSetValueEventArgs built from the input's IntHashSetValue. A wrong input
 * type is traced with its runtime type and the current stack trace, then rejected with
 * ArgumentOutOfRangeException; ignoreAction is always false.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib {
	public class IntHashSetGenericAssignerFunction : GenericAssignerFunction {

		private readonly static SeverityTraceSource managerList = new SeverityTraceSource("IntHashSetGenericAssignerFunction");

		#region Fields

		#endregion

		#region Construction/Destruction

		public IntHashSetGenericAssignerFunction(FunctionId functionId, string[] legends, IntHashSetGenericFunction genFunc) : base(functionId, DisplayAs.DisplayAsIntHashSet, legends, genFunc, DisplayUnits.DisplayUnitsUnknown) {
		}

		public IntHashSetGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, IntHashSetGenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), legends, genFunc) {
		}

		#endregion

		#region Serialization

		#endregion

		#region Public Methods

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
			ignoreAction = false;
			if (!(linkedRawInputVal is IntHashSetValueEventArgs inputVal)) {
				managerList.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not an IntHashSetValueEventArgs, it is {0}", linkedRawInputVal.GetType());
				// Environment.StackTrace records the chain of callers at the point where the wrong
				// value arrived, before the exception unwinds it.
				managerList.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
				throw new ArgumentOutOfRangeException("linkedRawInputVal", "not an IntHashSetValueEventArgs");
			} else {
				// The result is a separate event-args object from the input, built around the
				// input's IntHashSetValue.
				return new IntHashSetValueEventArgs(inputVal.IntHashSetValue);
			} // else
		} // AssignerAction

		#endregion

	}

}
