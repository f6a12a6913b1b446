/*
 * Carries KVM card state between the assigner framework and the card: a command token logs its
 * GPIO States and pushes them to displays through a private send-only function. A second function
 * takes KvmFunctions values from its input and passes each one to the card object given at
 * construction. A third function shows a screen position as two integers and ignores input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace KvmCard
{
	sealed class QueueProviderServerLayout : CommandToken
	{
		private readonly SeverityTraceSource traceSource;
		private readonly OutputsFunction outputsFunction;

		public QueueProviderServerLayout(SeverityTraceSource traceSource): base(12)
		{
			this.traceSource = traceSource;
			// The private function has an empty Input, so it only sends outward; its minimum comes
			// from the Function regularity and its initial value is 0.
			outputsFunction = new OutputsFunction("KvmCardOutputsDriver", AssignerRegularity.Function, AssignerRegularityHelper.Min(AssignerRegularity.Function), 0);
		}

		public override int Index
		{
			get { return 1; }
		}

		protected override void OrderXmlFile()
		{
			// The States are logged before they are sent, so the trace shows what was about to be
			// pushed even if sending throws.
			traceSource.TraceEvent(TraceEventType.Information, 0, "Updating KVM card GPO states with {0}", States);

			outputsFunction.SendStates(States);
		}
		private class OutputsFunction : AssignerFunction
		{
			public OutputsFunction(string name, AssignerRegularity regularity, int minimum, int initial)
				: base(name, regularity, minimum, initial)
			{
			}

			public void SendStates(GpioCollection states)
			{
				SendToDisplays(new GpioCollectionValueEventArgs(states));
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}
	}
	public class EmulatorQueueServerLayout : AssignerFunction
	{
		private readonly ProjectServiceServerLayout kvm;
		public EmulatorQueueServerLayout(ProjectServiceServerLayout kvm)
			: base("KVM Control", AssignerRegularity.LastWins, AssignerRegularityHelper.Min(AssignerRegularity.LastWins), 0, DisplayAs.VideoSourceSelector, null, InputValidity.AlwaysValid)
        {
			this.kvm = kvm;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("KvmAssignerFunction", true);

		protected override void Input(ValueEventArgs e)
		{
			// The `as` cast gives null for any other argument type, including other enum types,
			// and those cases take the error branch.
			var enumValueEventArgs = e as EnumValueEventArgs<KvmFunctions>;
			if (enumValueEventArgs != null)
			{
				trace.TraceInformation("Sending value {0} to the KVM", enumValueEventArgs.EnumValue);
				// The enum value is passed to the card unchanged.
				kvm.TestAddin(enumValueEventArgs.EnumValue);
			}
			else
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Expected a KvmFunctions Enum");
			}
		}
	}
	class PageOptionsServerLayout : AssignerFunction
	{
		public PageOptionsServerLayout(int minimum)
			: base("KVM Screen Position", AssignerRegularity.TieBreaker, minimum, 0, DisplayAs.TwoIntEntry, null)
		{
		}

		/// <summary>
		/// Input is ignored; the position only flows out through SplitNode.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		internal void SplitNode(int x, int y)
		{
			// Displays get a two-element list in the order x, then y.
			SendToDisplays(new IntListValueEventArgs(new List<int>{x,y}));
		}
	}
}
