/*
 * Drives one or more TileMeterDriver instances as a single meter from assigner Prepare and Display
 * events. The constructor registers the instance with PriroraDeviceMeterManager and sizes one
 * bar-info slot per driver. Prepare records output validity, display mode, overload mode and
 * ballistics flags, fills the bar infos from MeterFormatConverter, and switches each driver to
 * manual or auto update. Display turns an int or real value into either a dBFS level sent to every
 * driver or a fraction spread across the drivers in proportion to their segment counts. Derived
 * classes supply UpdateLevel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls;

/// <summary>
/// This assigner deals with prepare and display messages for a TileMeter
/// Note that a Tile Meter is one single bar, just like the physical meters on a ZETA, whereas a Tiled Meter 
/// (ie. display assigner of MeterRegularity:tiled) is a series of adjacent bar meter displays.
/// </summary>
public abstract class MeterAssignerControl : AssignerControl
{
	protected MeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, TileMeterDriver meterDriver) :
		this(name, regularity, regular, index, new[] { meterDriver })
	{
	}

	protected MeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IReadOnlyList<TileMeterDriver> meterDrivers, bool useLargestPossibleFormat = false) :
		base(name, regularity, regular, index)
	{
		PriroraAssert.Assert(meterDrivers != null && meterDrivers.Count > 0, "MeterAssignerControl(): At least one TileMeterDriver must be specified.");
		// Registration happens before the fields below are assigned, so the manager holds this
		// instance before its drivers and bar infos are set.
		PriroraDeviceMeterManager.Instance.AddMeter(this);

		m_ReducedLedTileMeter = useLargestPossibleFormat;
		m_outputValidity = OutputValidity.OutputValid;
		m_meterDrivers = meterDrivers;
		m_meterBarInfos = new MeterFormatConverter.SingleMeterBarInfo[m_meterDrivers.Count];
	}

	static readonly     SeverityTraceSource Log = new("MeterAssignerControl");

	protected int NumTileMeterLegs
	{
		get => m_meterDrivers.Count;
	}

	public bool BallisticsAlreadyDone { get; private set; }

	protected bool ValuesAlreadydB { get; private set; }

	protected bool ManualMeterDisplayMode { get; private set; }

	public override void Prepare(PrepareEventArgs e)
	{
		m_outputValidity = e.OutputValid;
		m_DisplayAs = e.DisplayAs;
		m_LawToControl = null;
		// Manual mode applies only when a non-meter DisplayAs arrives with invalid output, and a
		// MeterPrepareEventArgs always clears it below.
		ManualMeterDisplayMode = e.DisplayAs != DisplayAs.DisplayAsMeter && e.OutputValid == OutputValidity.OutputInvalid;

		IReadOnlyList<MeterFormatConverter.SingleMeterBarInfo> meters;
		if (e is MeterPrepareEventArgs meterPrepare)
		{
			ManualMeterDisplayMode  = false;
			m_meterOverloadDisplayMode = meterPrepare.MeterOverloadDisplayMode;
			BallisticsAlreadyDone = meterPrepare.BallisticsAlreadyApplied;
			ValuesAlreadydB = meterPrepare.ValuesAlreadydB;
			// With zero meter sources no bar infos are produced, so the loop below sets every
			// leg's entry to null.
			meters = meterPrepare.NumMeterSources != 0 ? MeterFormatConverter.ProcessPrepareData(NumTileMeterLegs, meterPrepare, m_ReducedLedTileMeter) : Array.Empty<MeterFormatConverter.SingleMeterBarInfo>();
		}
		else
		{
			meters = Array.Empty<MeterFormatConverter.SingleMeterBarInfo>();
			if (e is RealPrepareEventArgs real)
			{
				// Only a real prepare builds this law, which Display later uses to turn real
				// values into a fraction.
				m_LawToControl = LawBuilder.MakeMeALaw(real, 1, 0, 0.25, false);
			}
		}

		for (var i = 0; i < NumTileMeterLegs; i++)
		{
			// Legs beyond the converted bars get null, so no bar info from an earlier Prepare
			// survives.
			m_meterBarInfos[i] = i < meters.Count ? meters[i] : null;
		}

		foreach (var driver in m_meterDrivers)
		{
			driver.ConfigureForUpdateMode(ManualMeterDisplayMode ? TileMeterDriver.TileMeterUpdateMode.Manual : TileMeterDriver.TileMeterUpdateMode.Auto);
			driver.DisplayTestColour(e.DisplayAs == DisplayAs.DisplayAsMeterTest ? e.BaseColour : LedColourType.NotSet);
		}
	}

	/// <summary>
	/// A driver that does not expose a segment count is counted as 14 segments.
	/// </summary>
	static int GetSegmentCount(TileMeterDriver meterDriver) => meterDriver is IDrivesSegmentedMeter bargraph ? bargraph.NumSegments : 14;

	public override void Display(ValueEventArgs e)
	{
		var num = m_meterDrivers.Sum(GetSegmentCount);
		double? fraction = null;
		double? level = null;

		switch (e)
		{
			case IntValueEventArgs intVal:
				fraction = (double)intVal.IntValue / num;
				break;
			case RealValueEventArgs realVal when m_DisplayAs == DisplayAs.DisplayAsDbFS:
				level = realVal.RealValue;
				break;
			case RealValueEventArgs realVal when m_LawToControl != null:
				fraction = m_LawToControl.FunctionToControl(realVal.RealValue);
				break;
			case RealValueEventArgs:
				Log.TraceEvent(TraceEventType.Error, "Display called with Real value, but no test mode law has been built");
				break;
			default:
				// A plain ValueEventArgs displays nothing and is not logged. Only unhandled
				// subclasses are reported.
				if (e.GetType() != typeof(ValueEventArgs))
					Log.TraceEvent(TraceEventType.Error, "Display called with unsupported value {0}", e);
				break;
		}

		if (level is { } l)
		{
			foreach (var driver in m_meterDrivers)
			{
				driver.SendLevel(l);
			}
		}

		if (fraction is not { } f)
			return;

		foreach (var driver in m_meterDrivers)
		{
			double value;
			// Once the fraction is used up, every remaining driver is shown at 0.
			if (f <= 0)
			{
				value = 0;
			}
			else
			{
				// With drivers of 14 and 6 segments, num is 20. For f = 0.85, the first share 0.7
				// is below f, so it shows 1.0 and f drops to 0.15. The second share 0.3 is not
				// below f, so it shows 0.5 and f becomes 0.
				var value2 = (double)GetSegmentCount(driver) / (double)num;
				if (value2 < f)
				{
					value = 1.0;
					f -= value2;
				}
				else
				{
					value = f / value2;
					f = 0.0;
				}
			}

			driver.DisplayTestModeFraction(value);
		}
	}

	public abstract void UpdateLevel();

	protected OutputValidity                          m_outputValidity;
	protected MeterOverloadDisplayMode                m_meterOverloadDisplayMode;
	protected MeterFormatConverter.SingleMeterBarInfo[] m_meterBarInfos;
	protected readonly IReadOnlyList<TileMeterDriver> m_meterDrivers;
	readonly bool              m_ReducedLedTileMeter;

	DisplayAs m_DisplayAs;       // DisplayAs from last Prepare - for DisplayAs.DisplayAsDbFS

	ILaw? m_LawToControl;        // The LawToControl is only used by TESTMODE-Real
}
