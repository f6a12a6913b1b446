using System.Collections.Concurrent;
using PRIRORA.NetworkTypes;
using static PRIRORA.NetworkTypes.Constants.FXConstants;

namespace PRIRORA.DisplayUtils;

public static class ValueLabels
{
	/// <summary>
	/// Returns a fixed label for the named endpoint values of each display kind, or null so the
	/// caller formats the number itself.
	/// </summary>
	public static string ValueLabel(this DisplayAs displayAs, double value)
	{
		// Exact comparisons, so only values of exactly -1, 0 or 1 get a letter.
		if ((displayAs == DisplayAs.Pan || displayAs == DisplayAs.PanNfX) && value == -1) return "L";
		if ((displayAs == DisplayAs.Pan || displayAs == DisplayAs.PanNfX) && value == 0) return "C";
		if ((displayAs == DisplayAs.Pan || displayAs == DisplayAs.PanNfX) && value == 1) return "R";
		if (displayAs == DisplayAs.TGFaderLeftRight && value == 0) return "F";
		if (displayAs == DisplayAs.TGFaderLeftRight && value == 1) return "R";

		if (displayAs == DisplayAs.TGFaderBackTop && value == 0) return "B";
		if (displayAs == DisplayAs.TGFaderBackTop && value == 1) return "T";

		if (displayAs == DisplayAs.TGBalanceFastSlow && value == 0) return "Fast";
		if (displayAs == DisplayAs.TGBalanceFastSlow && value == 1) return "Slow";

		// The value is truncated to int before the infinity check.
		if (displayAs == DisplayAs.AutoPanLfoSteps && AutoPanLfoStepsIsConsideredInfinite((int) value)) return "∞";
		return null;
	}
}
