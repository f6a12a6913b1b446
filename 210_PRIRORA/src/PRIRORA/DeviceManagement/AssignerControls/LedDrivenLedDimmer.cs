/*
 * Maps the on or flashing state of an LED assigner control to a brightness fraction for other
 * LEDs. The constructor creates a DisplayIfValidEventAssignerControl and subscribes to its
 * DisplayIfValidChanged event. That event handler recomputes BrightnessFraction and raises
 * BrightnessFractionChanged.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DeviceManagement.AssignerControls;

/// <summary>
/// Implements BrightnessFraction by listening for whether the passed LED control is lit (or flashing).
/// </summary>
public class LedDrivenLedDimmer:ILedDimmer
{
	static readonly SeverityTraceSource Log = new("LedDrivenDimmer");

	public LedDrivenLedDimmer(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, double brightnessFraction)
	{
		m_DimFraction = brightnessFraction;

		var assigner = new DisplayIfValidEventAssignerControl(controlName, controlRegularity, controlRegular, controlIndex);
		assigner.DisplayIfValidChanged += assigner_DisplayIfValidChanged;
	}

	public event EventHandler? BrightnessFractionChanged;

	public double BrightnessFraction
	{
		get => m_BrightnessFraction;
		private set => m_BrightnessFraction = value;
	}

	void assigner_DisplayIfValidChanged(object? sender, ValueEventArgs? e)
	{
		bool isDimming;
		if (e == null)
		{
			isDimming = false;
		}
		else if (e is LedValueEventArgs led)
		{
			isDimming = led.LedStatus is LedStatus.On or LedStatus.Flash;
		}
		else
		{
			Log.TraceEvent(TraceEventType.Error, "LED control received unsupported value {0}", e);
			isDimming = false;
		}

		// A null value, a non-LED value or an LED that is neither on nor flashing gives full
		// brightness 1. With brightnessFraction 0.3, an LED turning On gives 0.3 and turning Off
		// gives 1 again.
		var newDimFraction = isDimming ? m_DimFraction : 1;

		// Raising the event only on an actual change means repeated displays of the same LED state
		// notify no one.
		if (newDimFraction != BrightnessFraction)
		{
			BrightnessFraction = newDimFraction;
			BrightnessFractionChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	readonly double			m_DimFraction;
	double m_BrightnessFraction = 1;
}
