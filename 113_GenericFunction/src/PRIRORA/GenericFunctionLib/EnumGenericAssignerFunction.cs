/*
 * Passes enum values through an assigner typed on TEnum and publishes the enum's valid entries in
 * the prepare data. AssignerAction accepts only EnumValueEventArgs<TEnum> and builds its result
 * through the GetEnumValueEventArgs factory from the input's EnumValue. CollatePrepareData copies
 * ValidEntries from the linked EnumGenericFunction<TEnum> into EnumPrepareEventArgs<TEnum> before
 * the base collation runs. Input of the wrong type is traced with its runtime type, the expected
 * TEnum and a stack trace.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib {
	/// <summary>
	/// Kept outside the generic class because a static field in a generic type exists once per
	/// closed type; here every TEnum shares one trace source.
	/// </summary>
	internal static class EnumAssignerTrace {
		public static SeverityTraceSource traceSource = new SeverityTraceSource("EnumGenericAssignerFunction");
	}

	public class EnumGenericAssignerFunction<TEnum> : GenericAssignerFunction where TEnum : struct, System.Enum {

		#region Fields

		#endregion

		#region Construction/Destruction

		public EnumGenericAssignerFunction(FunctionId functionId, string[] legends, EnumGenericFunction<TEnum> genFunc, DisplayAs displayAs = DisplayAs.DisplayAsEnum) : base(functionId, displayAs, legends, genFunc, DisplayUnits.DisplayUnitsUnknown) {
		}

		public EnumGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, EnumGenericFunction<TEnum> genFunc, DisplayAs displayAs = DisplayAs.DisplayAsEnum) : this(new FunctionId(name, regularity, regular, index), legends, genFunc, displayAs) {
		}

		#endregion

		#region Serialization

		#endregion

		#region Public Methods

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
			// Set first; this method never asks for the action to be ignored.
			ignoreAction = false;
			if (!(linkedRawInputVal is EnumValueEventArgs<TEnum> inputVal)) {
				EnumAssignerTrace.traceSource.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not an EnumValueEventArgs, it is {0}, TEnum is {1}", linkedRawInputVal.GetType(), typeof(TEnum));
				EnumAssignerTrace.traceSource.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
				throw new ArgumentOutOfRangeException("linkedRawInputVal", "not an EnumValueEventArgs");
			} else {
				return EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(inputVal.EnumValue);
			} // else
		} // AssignerAction

		#endregion

		protected override void CollatePrepareData() {
			if (PrepareData == null) {
				PrepareData = new EnumPrepareEventArgs<TEnum>();
			}
			EnumPrepareEventArgs<TEnum> prepareArgs = PrepareData as EnumPrepareEventArgs<TEnum>;
			EnumGenericFunction<TEnum> genericFunction = GenericFunction as EnumGenericFunction<TEnum>;
			// Read again on every collation, so a change in the linked function's valid entries
			// reaches the prepare data the next time it is collated.
			prepareArgs.ValidEnumEntries = genericFunction.ValidEntries;
			base.CollatePrepareData();
		}

	}

}
