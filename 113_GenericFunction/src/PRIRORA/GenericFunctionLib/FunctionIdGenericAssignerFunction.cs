/*
 * Assigner for function-identifier values. It accepts only FunctionIdValueEventArgs input and
 * returns that same object as its result, so no conversion happens. Any other input type is logged
 * with its runtime type and rejected with ArgumentOutOfRangeException, and ignoreAction is always
 * false.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib {
	public class FunctionIdGenericAssignerFunction : GenericAssignerFunction {

		private readonly static SeverityTraceSource managerList = new SeverityTraceSource("FunctionIdGenericAssignerFunction");

		#region Fields

		#endregion

		#region Construction/Destruction

		public FunctionIdGenericAssignerFunction(FunctionId functionId, string[] legends, FunctionIdGenericFunction genFunc) : base(functionId, DisplayAs.DisplayAsFunctionId, legends, genFunc, DisplayUnits.DisplayUnitsUnknown) {
		}

		/// <summary>
		/// Builds the FunctionId from its four parts and chains to the other constructor.
		/// </summary>
		public FunctionIdGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, FunctionIdGenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), legends, genFunc) {
		}

		#endregion

		#region Serialization

		#endregion

		#region Public Methods

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
			ignoreAction = false;
			if (!(linkedRawInputVal is FunctionIdValueEventArgs functionIdValue)) {
				managerList.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not an FunctionIdValueEventArgs, it is {0}", linkedRawInputVal.GetType());
				throw new ArgumentOutOfRangeException("linkedRawInputVal", "not a FunctionIdValueEventArgs");
			} else {
				// Returns the input instance itself rather than a new one, so the result and the
				// linked raw input are the same object.
				return functionIdValue;
			} // else
		} // AssignerAction

		#endregion

	}

}
