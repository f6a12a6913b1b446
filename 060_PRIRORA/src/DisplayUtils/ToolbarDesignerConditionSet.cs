using System;
using System.Text;

using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils {
	/// <summary>
	/// Text rendering helpers for LED ring states.
	/// </summary>
	internal static class ToolbarDesignerConditionSet {
		/// <summary>
		/// Renders the LED ring state as text
		/// </summary>
		/// <param name="self"></param>
		/// <param name="numberLedCharacters">If less than led count, will show decimal value and centre led</param>
		/// <returns></returns>
		internal static String HideEmulator(this DawLedRingValueEventArgs self, int? numberLedCharacters = null) {
			var led = self.GetIndividualLedStates();
			var centreLed = self.CentreLedState;
			string newName;

			// When fewer characters are available than there are LEDs, the numeric value is shown
			// instead, with "*" added if the centre LED is lit.
			if(numberLedCharacters.HasValue && (numberLedCharacters.Value < led.Count)) {
				var centreString = self.CentreLedState ?  "*" : string.Empty;
				newName = string.Format("{0}{1}", self.LedValue, centreString);
			} else {
				StringBuilder ledText = new StringBuilder();
				// For an even LED count this picks the lower of the two middle LEDs, for example
				// index 5 of 12.
				var centreIndex = (led.Count-1)/2;


				for(int index = 0; index < led.Count; ++index) {
					string ourState;
					// The block glyphs come from code page 437. This lookup can throw on runtimes
					// that do not register that code page.
					System.Text.Encoding codePage = Encoding.GetEncoding("437");

					// A lit centre LED overrides that LED's own state.
					if((index == centreIndex) && centreLed) {
						ourState = codePage.GetString(new byte[] { 223 }); //upper half block
					} else {
						ourState = led[index] ? codePage.GetString(new byte[] { 219 }) : codePage.GetString(new byte[] { 176 }); // filled block or light shade
					}
					ledText.Append(ourState);
				}
				newName = ledText.ToString();
			}

			return newName;
		}
	}
}
