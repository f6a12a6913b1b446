/*
 * Wraps a text-based assigner function around a database-site source, shown as plain text with
 * space-separated units. ClearDrive accepts only TextValueEventArgs input and returns a fresh
 * TextValueEventArgs that carries the same TxtValue. Any other input type is traced as an error
 * and raises ArgumentOutOfRangeException.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	using System;
	using System.Diagnostics;

	public class LineOptionsRegistryTree : PathInfoRegistryTree
	{
		public LineOptionsRegistryTree(FunctionId functionId, string[] labels, DatabaseSiteRegistryTree source)
			: base(functionId, DisplayAs.PlainText, labels, source, DisplayUnits.SpaceSeparated)
		{
		}

		public LineOptionsRegistryTree(string name, AssignerRegularity regularity, int group, int number, string[] labels, DatabaseSiteRegistryTree source)
			: this(new FunctionId(name, regularity, group, number), labels, source)
		{
		}

		/// <summary>
		/// Single-label overload; the label becomes a one-element labels array.
		/// </summary>
		public LineOptionsRegistryTree(string name, AssignerRegularity regularity, int group, int number, string label, DatabaseSiteRegistryTree source)
			: this(new FunctionId(name, regularity, group, number), new[] { label }, source)
		{
		}

		static SeverityTraceSource trace = new SeverityTraceSource("TextGenericAssignerFunction", true);

		public override ValueEventArgs ClearDrive(ValueEventArgs currentValue, ValueEventArgs linkedValue, ValueEventArgs linkedRawInputVal, out bool rejected)
		{
			rejected = false;
			var textArgs = linkedRawInputVal as TextValueEventArgs;
			if (textArgs == null)
			{
				// The rejected flag is still false on this path, because the method throws instead
				// of returning.
				trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a TextValueEventArgs, it is {0}", linkedRawInputVal.GetType());
				throw new ArgumentOutOfRangeException("linkedRawInputVal", "not a TextValueEventArgs");
			}

			// A new instance is built from TxtValue, so the caller never gets back the raw input
			// object itself.
			return new TextValueEventArgs(textArgs.TxtValue);
		}
	}
}
