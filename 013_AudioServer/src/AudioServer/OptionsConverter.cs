/*
 * Mute switch assigner for a MenuTable that takes over switch presses while a safe-mode arm
 * function or a join command is on. If neither is on, or the input is not a Toggle, On or Off
 * switch event, the base AssignerAction handles it. Outside safe mode a press is turned into a
 * mute value here. In safe mode, only a join press is consumed and routed to OrderLine with the
 * pressing surface's id. NavigateEmulator picks the normal or safe-mode LED set and is applied
 * once from the mute function's InSafeMode at construction.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
	internal class OptionsConverter : SwitchGenericAssignerFunction, TemplateSettings
	{
		private readonly MenuTable muteFunction;
		/// <summary>
		/// Normal LED set, passed to SetLedStates in the order 1, 2, 3: fast green, slow with
		/// default colours, fast red.
		/// </summary>
		private static readonly SwitchGenericAssignerFunction.LedValue NormalLed2 = new SwitchGenericAssignerFunction.LedValue(LedStatus.Slow, default(LedColourType), default(LedColourType));
		private static readonly SwitchGenericAssignerFunction.LedValue NormalLed1 = new SwitchGenericAssignerFunction.LedValue(LedStatus.Fast, LedColourType.Green, default(LedColourType));
		private static readonly SwitchGenericAssignerFunction.LedValue NormalLed3 = new SwitchGenericAssignerFunction.LedValue(LedStatus.Fast, LedColourType.Red, default(LedColourType));
		/// <summary>
		/// Safe-mode set in the same order: solid green, fast yellow, solid red.
		/// </summary>
		private static readonly SwitchGenericAssignerFunction.LedValue SafeModeLed1 = new SwitchGenericAssignerFunction.LedValue(LedStatus.Solid, LedColourType.Green, default(LedColourType));
		private static readonly SwitchGenericAssignerFunction.LedValue SafeModeLed2 = new SwitchGenericAssignerFunction.LedValue(LedStatus.Fast, LedColourType.Yellow, default(LedColourType));
		private static readonly SwitchGenericAssignerFunction.LedValue SafeModeLed3 = new SwitchGenericAssignerFunction.LedValue(LedStatus.Solid, LedColourType.Red, default(LedColourType));
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("FaderMuteSwitchGenericAssignerFunction");
		public OptionsConverter(string name, AssignerRegularity regularity, int regular, int index, string[] legends, MenuTable muteFunction) : base(name, regularity, regular, index, legends, muteFunction)
		{
this.muteFunction = muteFunction;
this.NavigateEmulator(this.muteFunction.InSafeMode);
		}
		/// <summary>
		/// Calls OrderLine with false and no surface id, whereas the safe-mode join path below
		/// passes true and the surface id.
		/// </summary>
		void TemplateSettings.EditNode()
		{
this.muteFunction.OrderLine(false, null);
		}
		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
ValueEventArgs valueEventArgs = null;
ignoreAction = false;
// Stays true unless a branch below fully handles the input; a true value sends the input to the
// base handler.
bool flag = true;
((TraceSource)OptionsConverter.Log).TraceEvent(TraceEventType.Verbose, 0, "processing an input {0} current is {1}, {2}", new object[]
{
	linkedRawInputVal,
	currentDisplayValue,
	currentUngroupedValue
});
// Either function may be absent; the null-conditional with ?? false treats a missing function as
// off.
bool safeModeArmed = TempestCentreSection.EarlyAccess.ConnectEmulator?.CurrentBoolValue.BoolValue ?? false;
PageManager joinCommand = TempestCentreSection.EarlyAccess.JoinCommand;
bool joinActive = joinCommand?.CurrentBoolValue.BoolValue ?? false;
bool flag2 = safeModeArmed || joinActive;
if (flag2)
{
	SwitchValueEventArgs switchValueEventArgs;
	bool flag3 = (switchValueEventArgs = (linkedRawInputVal as SwitchValueEventArgs)) != null;
	if (flag3)
	{
		SwitchEventType switchValue = switchValueEventArgs.SwitchValue;
		bool flag4 = switchValue == SwitchEventType.Toggle || switchValue == SwitchEventType.On || switchValue == SwitchEventType.Off;
		if (flag4)
		{
			// Outside safe mode, ProcessStream runs first, then the join command (if on) receives
			// this assigner, then the new value is chosen.
			bool inSafeMode = this.muteFunction.InSafeMode;
			if (!inSafeMode)
			{
				this.muteFunction.ProcessStream();
				if (joinActive)
				{
					joinCommand.ConnectDisk(this);
				}
				// Toggle inverts the mute function's current value; On gives True and Off gives
				// False.
				SwitchEventType switchValue2 = switchValueEventArgs.SwitchValue;
				if (switchValue2 != SwitchEventType.Toggle)
				{
					if (switchValue2 != SwitchEventType.On)
					{
						if (switchValue2 == SwitchEventType.Off)
						{
							valueEventArgs = BoolValueEventArgs.False;
						}
					}
					else
					{
						valueEventArgs = BoolValueEventArgs.True;
					}
				}
				else
				{
					valueEventArgs = BoolValueEventArgs.GetBoolValueEventArgs(!this.muteFunction.CurrentBoolValue.BoolValue);
				}
				// The base handler is skipped, so the value chosen here is returned with
				// ignoreAction false.
				flag = false;
			}
			else
			{
				// In safe mode without join, flag stays true and the press falls through to the
				// base handler.
				if (joinActive)
				{
					this.muteFunction.OrderLine(true, new short?(((AssignerArgs)linkedRawInputVal).SurfaceId));
					// The press is consumed: a null value is returned with ignoreAction true.
					ignoreAction = true;
					valueEventArgs = null;
					flag = false;
				}
			}
		}
	}
}
bool flag7 = flag;
if (flag7)
{
	// The base call sets ignoreAction through its own out parameter.
	valueEventArgs = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
}
return valueEventArgs;
		}
		public void NavigateEmulator(bool inSafeMode)
		{
bool flag = inSafeMode;
if (flag)
{
	base.SetLedStates(OptionsConverter.SafeModeLed1, OptionsConverter.SafeModeLed2, OptionsConverter.SafeModeLed3);
}
else
{
	base.SetLedStates(OptionsConverter.NormalLed1, OptionsConverter.NormalLed2, OptionsConverter.NormalLed3);
}
		}
	}
}
