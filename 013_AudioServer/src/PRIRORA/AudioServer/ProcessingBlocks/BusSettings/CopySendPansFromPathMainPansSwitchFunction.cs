/*
 * Acts as a trigger switch that copies path main pans to one bus's send pans. When the switch is
 * triggered, it calls EnableDevice on every registered path context with the bus regularity and
 * number captured at construction. Contexts register through the static CheckCondition. The list
 * is static, so all switch instances act on the same contexts, and nothing here ever removes an
 * entry.
 */
#region Using Directives

using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

#endregion // Using Directives

namespace PRIRORA.AudioServer.ProcessingBlocks.BusSettings
{
	public class CopySendPansFromPathMainPansSwitchFunction : TriggerSwitchAssignerFunction
	{
		#region Private Fields
		private readonly AssignerRegularity busRegularity;
		private readonly int busRegular;
		private static readonly string[] legends = new[] { "CpyP", "Copy Pan", "Copy Main Path Pans to Send Pans" };
		#endregion // Private Fields

		public CopySendPansFromPathMainPansSwitchFunction(
			string name,
			AssignerRegularity regularity,
			int regular,
			int index)
			: base(name, regularity, regular, index,
			LedStatus.Flash, LedStatus.On, null)
		{
			this.busRegularity = regularity;
			this.busRegular = regular;
			// Adds three legends of increasing length, from a four-letter tag to a full
			// description.
			this.AddLegends(legends);
		}
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
			"CopySendPansFromPathMainPansSwitchFunction", SourceLevels.Information);
		#region Public Methods
		private static readonly List<DirectoryContext> pathContexts = new List<DirectoryContext>();

		internal static void CheckCondition(DirectoryContext pathContext)
		{
			pathContexts.Add(pathContext);
		}
		#endregion // Public Methods

		#region Protected Methods

		protected override void TriggerInput()
		{
			traceSource.TraceEvent(
				TraceEventType.Information, "About to copy Paths' Main pans to bus {0} {1} per-send Pans",
				this.busRegularity, this.busRegular);
			// Contexts are visited in registration order, and a context registered twice is called
			// twice.
			foreach (DirectoryContext p in pathContexts)
			{
				p.EnableDevice(this.busRegularity, this.busRegular);
			}
		}
		#endregion // Protected Methods
	}
}
