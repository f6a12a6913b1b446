/*
 * Turns user text into a value event, chosen first by the runtime type of prepareEventArgs and
 * then by its DisplayAs. Real values go through TryParseRealValue, except meter text, which is
 * never parsed. Integers lose their ASCII letters and are parsed and clamped. Enum-typed arguments
 * become plain text, encrypted text or a switch value, or are handed to AddCommand. The result is
 * true only for an accepted in-range value, and a clamped event may be returned alongside false.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using PRIRORA.DisplayUtils;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayStrings
{
    public static partial class ValueDisplayStringParser
    {
        public static bool ParseString(string valueString, PrepareEventArgs prepareEventArgs, out ValueEventArgs newValueEventArgs)
        {
            newValueEventArgs = null;
            var valid = false;
            // beware of ordering here - prepareEventArgs can only be one type
            switch (prepareEventArgs)
            {
                case RealPrepareEventArgs _:
                    switch (prepareEventArgs.DisplayAs)
                    {
                        case DisplayAs.DecibelGainMeterText:
                            break;
                        default:
	                        valid = valueString.TryParseRealValue(prepareEventArgs as RealPrepareEventArgs,
		                        out RealValueEventArgs eventArgs);
	                        // A clamped out-of-range value is still passed back even though valid
	                        // is false.
	                        if (eventArgs != null)
		                        newValueEventArgs = eventArgs;
	                        break;
                    }

                    break;

                case IntPrepareEventArgs _:
                    try
                    {
	                    // Removes ASCII letters only, so "12dB" becomes "12", and "12 dB" keeps a
	                    // trailing space, which int.Parse accepts. Overflow or any other leftovers
	                    // throw and leave the result null and false.
	                    var parse = Regex.Replace(valueString, "[a-zA-Z]", "");
	                    var intValue = int.Parse(parse, CultureInfo.CurrentCulture);
                        var pe = prepareEventArgs as IntPrepareEventArgs;
                        if (intValue < pe.TravelMin)
                            intValue = pe.TravelMin;
                        else if (intValue > pe.TravelMax)
                            intValue = pe.TravelMax;
                        else
                            valid = true;

                        newValueEventArgs = new IntValueEventArgs(intValue);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        
                    }
                    break;

                // Must stay above the plain EnumPrepareEventArgs case, because the first matching
                // case wins and SourceText would otherwise be handled there.
                case EnumPrepareEventArgs _ when prepareEventArgs.DisplayAs == DisplayAs.SourceText:
                    newValueEventArgs = new LongNameSetValueEventArgs(valueString);
                    valid = true;
                    break;

                case EnumPrepareEventArgs _:
                {
                    if (prepareEventArgs.DisplayAs == DisplayAs.TextDisplay)
                    {
                        newValueEventArgs = new TextValueEventArgs(valueString);
                        valid = true;
                    }
                    else if (prepareEventArgs.DisplayAs == DisplayAs.EncryptedTextDisplay
                             && prepareEventArgs is EncryptedTextPrepareEventArgs erpe
                             && Cryptography.CryptographyProvider != null)
                    {
                        // Needs a provider and EncryptedTextPrepareEventArgs. The text is
                        // encrypted with the argument's password for the current user, and a
                        // CryptographicException leaves the result null and false.
                        try
                        {
                            newValueEventArgs = new TextValueEventArgs(
                                Cryptography.CryptographyProvider.Encrypt(valueString, erpe.Password,
                                    ProtectionScope.CurrentUser));
                            valid = true;
                        }
                        catch (CryptographicException)
                        {
	                        
                        }
                    }
                    else if (prepareEventArgs.DisplayAs == DisplayAs.ToggleButtonText)
                    {
	                    valid = OrderResource(valueString, out newValueEventArgs);
                    }
                    else if (prepareEventArgs is EnumPrepareEventArgs eEpe)
                    {
	                    valid = AddCommand(valueString, eEpe, out newValueEventArgs);
                    }

                    break;
                }
            }

            return valid;
        }

        /// <summary>
        /// Parses the name case-insensitively as a SwitchEventType, which through Enum.TryParse
        /// also accepts numeric strings, and converts it with ToSwitchValueEventArgs; null, empty
        /// or unknown text gives null and false.
        /// </summary>
        private static bool OrderResource(string nameToken, out ValueEventArgs reasonCount)
        {
	        if (!string.IsNullOrEmpty(nameToken) && 
	            Enum.TryParse(nameToken, true, out SwitchEventType boolText))
	        {
		        reasonCount = boolText.ToSwitchValueEventArgs();
		        return true;
	        }

	        reasonCount = null;
	        return false;
        }
    }
}
