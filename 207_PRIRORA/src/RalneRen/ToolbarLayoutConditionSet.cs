using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
	/// <summary>
	/// Receives a count value and notifies on each update.
	/// </summary>
	internal class ToolbarLayoutConditionSet : AssignerControl
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ToolbarLayoutConditionSet(string name, AssignerRegularity regularity,
			int nextHandler, int nextMessage, Action nextService)
			: base(name, regularity, nextHandler, nextMessage)
		{
			m_update = nextService;
		}

		/// <summary>
		/// Trace
		/// </summary>
		private static readonly SeverityTraceSource outputsource = new SeverityTraceSource("HibernationTimeControl");

		/// <summary>
		/// The received count while the function is usable, or null.
		/// </summary>
		public int? OnboardSnapshotCount
		{
			get
			{
				int? value = null;
				// Null until Prepare has run once, so a count received before any viability
				// evidence is not reported.
				if (m_viability != null)
				{
					if (m_viability.OutputValid == OutputValidity.NotBlocked)
					{
						if (m_count != null)
						{
							// The received real value is rounded to the nearest integer, with ties
							// to even, so 2.5 gives 2 and 3.5 gives 4.
							value = Convert.ToInt32(m_count.RealValue);
						}
					}
				}
				return value;
			}
		}

		/// <summary>
		/// Response to reception of a functional value.
		/// </summary>
		/// <param name="value">Data received that may need external, display processing.</param>
		public override void Display(ValueEventArgs value)
		{
			// Null input or an unsupported type both clear the stored count; only the unsupported
			// type is traced.
			m_count = value as RealValueEventArgs;
			if ((m_count == null) && (value != null))
			{
				outputsource.TraceEvent(TraceEventType.Error, 0,
					"Display for {0} received ValueEventArgs of unsupported type {1}.", this, value.GetType());
			}
			// The callback fires even when the value was rejected, so listeners see the count
			// become null.
			m_update();
		}

		/// <summary>
		/// Response to experienced showability of functionality.
		/// </summary>
		/// <param name="args">The evidence of whether the function is usable in principle.</param>
		public override void Prepare(PrepareEventArgs args)
		{
			m_viability = args;
			// When the function becomes blocked, the stale count is cleared and listeners are
			// notified through Display.
			if (m_viability.OutputValid != OutputValidity.NotBlocked)
			{
				Display(null);
			}
		}

		/// <summary>
		/// The evidence of whether the function is usable in principle.
		/// </summary>
		private PrepareEventArgs m_viability = null;

		/// <summary>
		/// The last received count value.
		/// </summary>
		private RealValueEventArgs m_count = null;

		/// <summary>
		/// Is called after either property is assigned
		/// irrespective of whether the other has.
		/// </summary>
		private readonly Action m_update;
	}
}
