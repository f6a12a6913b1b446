using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RehearseMode.RemoteClientSupport
{
	/// <summary>
	/// The rehearse mode state of one recorder host's recorder: the recorder whose host id has the function's
	/// regularity and regular. It shows the recorder's state, and a value set through the assigner engages or
	/// disengages rehearse mode on that recorder.
	/// </summary>
	public sealed class RecorderSlotRehearseStateFunction : BoolGenericFunction
	{
		private static readonly string[] Names = { "Rhrs", "Rehearse", "Rehearse mode engaged" };

		private readonly FunctionId functionId;
		private Recorder recorder;

		public RecorderSlotRehearseStateFunction(FunctionId id)
			: base(BoolValueEventArgs.False, false)
		{
			functionId = id;
			SetFunctions(new SwitchGenericAssignerFunction(id, Names, this), new NoGenericStorage(this), new NoGenericGrouping(this));

			Recorder.RecorderCreated += OnRecorderCreated;
			Recorder.RecorderRemoved += OnRecorderRemoved;
			Attach(Recorder.Recorders.FirstOrDefault(IsOwnRecorder));
		}

		private bool IsOwnRecorder(Recorder candidate)
		{
			return candidate.RecorderHostId.RecorderRegularity == functionId.Regularity
				&& candidate.RecorderHostId.RecorderRegular == functionId.Regular;
		}

		private void OnRecorderCreated(object sender, RecorderEventArgs e)
		{
			if (IsOwnRecorder(e.Recorder))
				Attach(e.Recorder);
		}

		private void OnRecorderRemoved(object sender, RecorderEventArgs e)
		{
			if (e.Recorder == recorder)
				Attach(null);
		}

		private void Attach(Recorder value)
		{
			if (recorder != null)
				recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
			recorder = value;
			if (recorder != null)
				recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
			SetValue(BoolValueEventArgs.GetBoolValueEventArgs(recorder != null && recorder.RehearseModeEngaged), false, FunctionNewValueOrigin.Unknown);
		}

		private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
		{
			SetValue(BoolValueEventArgs.GetBoolValueEventArgs(((Recorder)sender).RehearseModeEngaged), false, FunctionNewValueOrigin.Unknown);
		}

		/// <summary>Sets the recorder's rehearse mode to the function's value.</summary>
		protected override void UpdateHardware()
		{
			var current = recorder;
			if (current != null && current.RehearseModeEngaged != CurrentBoolValue.BoolValue)
				current.RehearseModeEngaged = CurrentBoolValue.BoolValue;
		}
	}
}
