using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RehearseMode
{
	/// <summary>
	/// A bool function that switches RehearseMode on and off globally for all recorders.
	/// </summary>
	public sealed class GlobalRehearseModeFunction : BoolGenericFunction
	{
		public GlobalRehearseModeFunction()
			: base(BoolValueEventArgs.False, false)
		{
			// The Storage and Grouping don't matter.
			SetFunctions(mySwitchFunction = new SwitchGenericAssignerFunction("GlobalRehearseMode", AssignerRegularity.PerConsole, 0,
				0, new[] { "GRM ", "Global Rehearse Mode" }, this), new NoGenericStorage(this), new NoGenericGrouping(this));

			// Sets validity before any recorder event arrives, so the switch starts invalid when
			// no numbered recorder exists.
			UpdateValidity();

			// Ensure we respond when recorders arrive and depart.
			global::RehearseMode.RecorderRegistry.RecorderAdded += OnRecorderAdded;
			global::RehearseMode.RecorderRegistry.RecorderRemoved += OnRecorderRemoved;

			// From here on, values set through the assigner reach the recorders.
			fireAssignerInUpdateHardware = true;
		}
		private readonly SwitchGenericAssignerFunction mySwitchFunction;
		/// <summary>
		/// Cleared while the switch value is rearmed from recorder state, so UpdateHardware does
		/// not push that value back to every recorder. It is false while the function is built,
		/// so the initial value is not pushed either.
		/// </summary>
		private bool fireAssignerInUpdateHardware;

		/// <summary>
		/// A handler for when someone adds a recorder to the list.
		/// When we get a recorder, listen for RehearseMode changes so we can respond accordingly.
		/// </summary>
		private void OnRecorderAdded(object sender, RecorderEventArgs eventArgs)
		{
			// Ignore any errors in this handler.
			try
			{
				var recorder = eventArgs.Recorder;
				// Subscribed in the added handler and removed in the removed handler; a recorder
				// added twice would get duplicate handlers.
				recorder.RehearseModeEngagedChanged += OnRecorderRehearseModeChanged;
				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
			}
			catch (Exception e)
			{
				RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Error handling attachment of recorder: {0}", e.Message);
			}
		}

		/// <summary>
		/// A handler for when someone removes a recorder from the list.
		/// Stop listening to the recorder and update the switch accordingly.
		/// </summary>
		private void OnRecorderRemoved(object sender, RecorderEventArgs eventArgs)
		{
			// Ignore any errors in this handler.
			try
			{
				var recorder = eventArgs.Recorder;
				recorder.RehearseModeEngagedChanged -= OnRecorderRehearseModeChanged;
				recorder.RecorderNumberChanged -= OnRecorderNumberChanged;

				// NOTE: Validity is automatically updated in this handler.
				UpdateGlobalSwitchValue();
			}
			catch (Exception e)
			{
				RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Error handling detachment of recorder: {0}", e.Message);
			}
		}

		/// <summary>
		/// A handler for when anyone changes rehearsal mode on any recorder.
		/// sender=recorder | eventArgs=boolValue
		/// </summary>
		private void OnRecorderRehearseModeChanged(object sender, BoolValueEventArgs eventArgs)
		{
			UpdateGlobalSwitchValue();
		}

		/// <summary>
		/// A handler for when someone changes the number of a recorder.
		/// sender=recorder | eventArgs=intValue
		/// </summary>
		private void OnRecorderNumberChanged(object sender, IntValueEventArgs eventArgs)
		{
			// When a recorder gets a number other than zero while the global switch is on,
			// rehearse mode is engaged for that recorder too.
			if (sender is Recorder recorder)
			{
				// Only numbered recorders take the global state on; a recorder renumbered while
				// the switch is off keeps its own setting.
				if (recorder.RecorderNumber != 0 && CurrentBoolValue.BoolValue)
					SetRehearseModeForRecorder(recorder, CurrentBoolValue.BoolValue);
				// Runs even when nothing was engaged, because a number change to or from zero can
				// change validity.
				UpdateGlobalSwitchValue();
			}
		}

		/// <summary>
		/// Update the validity and the value of the switch from the state of the recorders.
		/// </summary>
		private void UpdateGlobalSwitchValue()
		{
			// With no numbered recorder the switch is invalid and rearmed to off.
			if (UpdateValidity() == false)
				RearmRehearseModeGlobalSwitchValue(false);
			else if (global::RehearseMode.RecorderRegistry.NumberedRecorders.All(R => R.RehearseModeEngaged.Equals(true)) != CurrentBoolValue.BoolValue)
				RearmRehearseModeGlobalSwitchValue(!CurrentBoolValue.BoolValue);
		}

		/// <summary>
		/// Set the input of the switch to valid or invalid based on whether there are any recorders.
		/// </summary>
		/// <returns>true to indicate (valid) recorders are present, false for no recorders.</returns>
		private bool UpdateValidity()
		{
			// Recorders numbered zero do not count, so a list of only unnumbered recorders leaves
			// the switch invalid.
			var anyPresent = global::RehearseMode.RecorderRegistry.AllRecorders.Any(R => R.RecorderNumber != 0);
			mySwitchFunction.SetInputValidity(anyPresent ? InputValidity.InputValid : InputValidity.InputInvalid, true);
			return anyPresent;
		}

		/// <summary>
		/// Rearm the GlobalRehearseMode switch.
		/// </summary>
		/// <param name="value">the new value.</param>
		private void RearmRehearseModeGlobalSwitchValue(bool value)
		{
			// The switch is set from the recorders here; without clearing the flag, UpdateHardware
			// would write this value back to all recorders and could override ones that differ.
			fireAssignerInUpdateHardware = false;
			SetValue(BoolValueEventArgs.GetBoolValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
			fireAssignerInUpdateHardware = true;
		}

		/// <summary>
		/// Engage or disengage rehearse mode for all recorders.
		/// </summary>
		/// <param name="engage">true to engage rehearse mode, false to disengage</param>
		private static void EngageRehearseModeForAllRecorders(bool engage)
		{
			foreach (var recorder in global::RehearseMode.RecorderRegistry.NumberedRecorders)
				SetRehearseModeForRecorder(recorder, engage);
		}

		/// <summary>
		/// Engage or disengage rehearse mode for a given recorder.
		/// </summary>
		/// <param name="recorder"></param>
		/// <param name="value"></param>
		private static void SetRehearseModeForRecorder(Recorder recorder, bool value)
		{
			recorder.RehearseModeEngaged = value;
		}

		/// <summary>
		/// Respond to a hardware update when the switch is forced (or released) by the assigner.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Runs only for values set through the assigner, not for rearms from recorder state.
			if (fireAssignerInUpdateHardware)
				EngageRehearseModeForAllRecorders(CurrentBoolValue.BoolValue);
		}
	}
}
