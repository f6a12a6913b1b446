/*
 * Renders an LED ring as text, with one block character per LED and a distinct glyph at the middle
 * LED when the centre LED is lit. If the caller's character limit is smaller than the LED count,
 * it shows the numeric LED value instead.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils.DisplayStrings;

public static class DawLedRingValueEventArgsDisplayHelper
{
	public static string DawLedRingDisplayString(
		this DawLedRingValueEventArgs dawLedRingValueEventArgs,
		int? desiredMaxChars = null)
	{
		List<bool> ledStates = dawLedRingValueEventArgs.GetIndividualLedStates();
		bool centreLedState = dawLedRingValueEventArgs.CentreLedState;

		string ledRingString;

		// With 11 LEDs and a limit of 8, the result is LedValue plus "*" if the centre LED is on;
		// with no limit, the full ring is drawn.
		if (desiredMaxChars != null && desiredMaxChars.Value < ledStates.Count)
		{
			ledRingString = string.Format(CultureInfo.InvariantCulture, "{0}{1}", dawLedRingValueEventArgs.LedValue, dawLedRingValueEventArgs.CentreLedState ? "*" : string.Empty);
		}
		else
		{
			StringBuilder builder = new StringBuilder();

			// An odd count gives the true middle (11 LEDs gives 5); an even count takes the lower
			// one (10 LEDs gives 4).
			int middleIndex = (ledStates.Count - 1) / 2;

			for (int index = 0; index < ledStates.Count; ++index)
			{
				string ledString;

				// Only the middle LED is replaced, and only while the centre LED is lit; otherwise
				// each LED is a filled or shaded block.
				if (index != middleIndex || !centreLedState)
				{
					ledString = ledStates[index] ? "\u2588" : "\u2591";
				}
				else
				{
					ledString = "\u2580";
				}

				builder.Append(ledString);
			}

			ledRingString = builder.ToString();
		}

		return ledRingString;
	}
}
