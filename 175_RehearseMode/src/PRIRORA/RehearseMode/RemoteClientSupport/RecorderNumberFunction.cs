using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RehearseMode.RemoteClientSupport
{
	/// <summary>
	/// The recorder number of one recorder host's recorder: the recorder whose host id has the function's
	/// regularity and regular. It shows the recorder's number, and a value set through the assigner numbers
	/// that recorder.
	/// </summary>
	public sealed class RecorderNumberFunction : IntRealGenericFunction
	{
		private static readonly string[] Names = { "RecN", "Recorder num", "Recorder number" };

		private readonly FunctionId functionId;
		private Recorder recorder;

		public RecorderNumberFunction(FunctionId id)
			: base(new RealValueEventArgs(0), 0, int.MaxValue)
		{
			functionId = id;
			SetFunctions(new KnobGenericAssignerFunction(id, DisplayAs.DisplayAsInt, Names, this), new NoGenericStorage(this), new NoGenericGrouping(this));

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
				recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
			recorder = value;
			if (recorder != null)
				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
			SetValue(new RealValueEventArgs(recorder != null ? recorder.RecorderNumber : 0), false, FunctionNewValueOrigin.Unknown);
		}

		private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			SetValue(new RealValueEventArgs(((Recorder)sender).RecorderNumber), false, FunctionNewValueOrigin.Unknown);
		}

		/// <summary>Numbers the recorder with the function's value.</summary>
		protected override void UpdateHardware()
		{
			var current = recorder;
			if (current != null && current.RecorderNumber != CurrentIntValue)
				current.RecorderNumber = CurrentIntValue;
		}
	}
}
