/*
 * Builds one RecordReturnInput for each number in the PerRehearsalSlot range of
 * AssignerRegularity, once for the whole process. Each one wraps an EventAssignerControl named
 * RecordReturnIn with that number, and callers enumerate All and pass switch events on through
 * Send.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
	internal sealed class RecordReturnInput
	{
		public const string ControlName = "RecordReturnIn";
		private static readonly RecordReturnInput[] all;
		private readonly int number;
		private readonly EventAssignerControl control;

		static RecordReturnInput()
		{
			var min = AssignerRegularityHelper.Min(AssignerRegularity.PerRehearsalSlot);
			// The range is inclusive at both ends, so for example a min of 1 and a max of 8 give a
			// count of 8.
			var count = AssignerRegularityHelper.Max(AssignerRegularity.PerRehearsalSlot) - min + 1;
			var numbers = Enumerable.Range(min, count);
			all = numbers.Select(Create).ToArray();
		}

		private RecordReturnInput(int number)
		{
			this.number = number;
			control = new EventAssignerControl(ControlName, AssignerRegularity.PerRehearsalSlot, Number, 0);
		}

		public static IEnumerable<RecordReturnInput> All { get { return all; } }

		public int Number { get { return number; } }

		public ControlId Id { get { return control.Id; } }

		public void Send(SwitchValueEventArgs args) { control.Send(args); }

		private static RecordReturnInput Create(int number) { return new RecordReturnInput(number); }
	}
}
