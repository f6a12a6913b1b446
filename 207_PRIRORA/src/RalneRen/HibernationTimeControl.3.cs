/*
 * Holds the hibernation time pushed into an assigner control. Prepare stores the output validity
 * and clears the held value when output is not valid. Display stores the incoming real value and
 * always runs the change callback. HibernationTime combines both and gives null unless output is
 * valid and a real value is held.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
	internal class HibernationTimeControl : AssignerControl
	{
		private readonly Action valueChanged;

		private PrepareEventArgs prepareArgs;

		private RealValueEventArgs realValue;

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("HibernationTimeControl");

		public int? HibernationTime
		{
			get
			{
				int? result = default(int?);
				if (this.prepareArgs != null && this.prepareArgs.OutputValid == OutputValidity.Valid && this.realValue != null)
				{
					result = new int?(Convert.ToInt32(this.realValue.RealValue));
				}
				return result;
			}
		}

		public HibernationTimeControl(string name, AssignerRegularity regularity, int id, int index, Action valueChanged) : base(name, regularity, id, index)
		{
			this.valueChanged = valueChanged;
		}

		public override void Display(ValueEventArgs e)
		{
			this.realValue = (e as RealValueEventArgs);
			// Only non-null arguments of another type are logged; a null argument, as Prepare
			// passes, just clears the value.
			if (this.realValue == null && e != null)
			{
				HibernationTimeControl.Trace.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", new object[]
				{
					this,
					e.GetType()
				});
			}
			// Runs even after clearing, so listeners see HibernationTime turn null.
			this.valueChanged();
		}

		public override void Prepare(PrepareEventArgs e)
		{
			this.prepareArgs = e;
			// The argument is dereferenced without a check, so it must not be null.
			if (this.prepareArgs.OutputValid != OutputValidity.Valid)
			{
				this.Display(null);
			}
		}
	}
}
