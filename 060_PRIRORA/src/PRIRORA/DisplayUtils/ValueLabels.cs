/*
 * Maps specific endpoint values of pan, transient-speed and step-count displays to short text
 * labels, and returns null for all other values.
 */
using System.Collections.Concurrent;
using PRIRORA.NetworkTypes;
using static PRIRORA.NetworkTypes.Constants.FXConstants;

namespace PRIRORA.DisplayUtils;

public static class ValueLabels
{
	/// <summary>
	/// Matches use exact double equality, so a pan value of -1 gives "L" but -0.99 gives null.
	/// </summary>
	public static string ValueLabel(this DisplayAs displayAs, double value)
	{
		if ((displayAs == DisplayAs.DisplayAsPanLeftRight || displayAs == DisplayAs.DisplayAsPluginPanLeftRight) && value == -1) return "L";
		if ((displayAs == DisplayAs.DisplayAsPanLeftRight || displayAs == DisplayAs.DisplayAsPluginPanLeftRight) && value == 0) return "C";
		if ((displayAs == DisplayAs.DisplayAsPanLeftRight || displayAs == DisplayAs.DisplayAsPluginPanLeftRight) && value == 1) return "R";
		if (displayAs == DisplayAs.DisplayAsPanFrontRear && value == 0) return "F";
		if (displayAs == DisplayAs.DisplayAsPanFrontRear && value == 1) return "R";

		if (displayAs == DisplayAs.DisplayAsPanBottomTop && value == 0) return "B";
		if (displayAs == DisplayAs.DisplayAsPanBottomTop && value == 1) return "T";

		if (displayAs == DisplayAs.DisplayAsTransientShaperSpeed && value == 0) return "Fast";
		if (displayAs == DisplayAs.DisplayAsTransientShaperSpeed && value == 1) return "Slow";

		// The value is truncated to int before the infinity check, so 7.9 is tested as 7.
		if (displayAs == DisplayAs.DisplayAsAutoPanNumberOfSteps && AutoPanLfoStepsIsConsideredInfinite((int) value)) return "∞";
		return null;
	}
}
