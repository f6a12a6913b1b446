namespace PRIRORA.DisplayUtils
{
    using global::PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Static helper class for ValueDisplayText objects. Static for now, but could factor into an instance
    /// if needed.
    /// </summary>
	public class ValueDisplayStringParser
    {
        /// <summary>
        /// Parses the display text into new value event args.
        /// </summary>
        /// <param name="valueString">
        /// The display text.
        /// </param>
        /// <param name="prepareEventArgs">
        /// The prepare event args that describe the value.
        /// </param>
        /// <param name="newValueEventArgs">
        /// The new Value Event Args.
        /// </param>
        /// <returns>
        /// True if the text is parsed successfully.
        /// </returns>
        public static bool ParseString(string valueString, PrepareEventArgs prepareEventArgs, out ValueEventArgs newValueEventArgs)
        {
			newValueEventArgs = null;

			var parseSucceeded = false;
			// Real parsing may fail yet still produce clamped args, so they are passed back even
			// when the result is false.
			if (prepareEventArgs is RealPrepareEventArgs)
			{
				parseSucceeded = valueString.TryParseRealValue(prepareEventArgs as RealPrepareEventArgs, out var realValueEventArgs);
				if (realValueEventArgs != null)
				{
					newValueEventArgs = realValueEventArgs;
				}
			}
			else if (prepareEventArgs is IntPrepareEventArgs intPrepareEventArgs)
			{
				// this is a number , maybe?
				try
				{
					// remove all letters
                    var intValue = int.Parse(System.Text.RegularExpressions.Regex.Replace(valueString, @"[a-zA-Z]", ""));
					// Letters are stripped before parsing, so "5dB" gives 5; out-of-range values
					// are clamped and reported as false.
					if (intValue < intPrepareEventArgs.TravelMin)
					{
						intValue = intPrepareEventArgs.TravelMin;
					}
					else if (intValue > intPrepareEventArgs.TravelMax)
					{
						intValue = intPrepareEventArgs.TravelMax;
					}
					else
					{
						parseSucceeded = true;
					}

					// Clamped values are still returned so the caller can apply the nearest valid
					// value.
					newValueEventArgs = new IntValueEventArgs(intValue);
				}
				catch (System.FormatException)
				{
					// Just return a null
				}
				catch (System.OverflowException)
				{
					// Just return a null
				}
			}

			// set is a long name edit
			else if (prepareEventArgs.DisplayAs == DisplayAs.LongName)
			{
				// Any text, empty included, is accepted as a long-name edit.
				newValueEventArgs = new LongNameSetValueEventArgs(valueString, NameEditStatus.User);
                parseSucceeded = true;
            }

			// set is an text event, like shortname
			else if (prepareEventArgs.DisplayAs == DisplayAs.DisplayAsString)
			{
				newValueEventArgs = new TextValueEventArgs(valueString);
                parseSucceeded = true;

            }

			return parseSucceeded;
        }
    }
}
