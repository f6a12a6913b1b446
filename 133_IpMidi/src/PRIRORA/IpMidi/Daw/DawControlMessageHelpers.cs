/*
 * Maps small integers to keypad and function-key DawControlMessage values through two fixed lookup
 * tables. Each getter looks the number up in its table. On a miss it calls PriroraAssert.Assert
 * with false and a message naming the bad number, and then returns DawControlMessage.Null if
 * execution continues past the assertion.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IpMidi.Daw
{
	/// <summary>
	/// Helpers for converting numbers into <see cref="DawControlMessage"/>.
	/// </summary>
	public static class DawControlMessageHelpers
	{
	    /// <summary>
	    /// Holds keys 0 through 9 only; any other number, such as 10 or -1, takes the miss path.
	    /// </summary>
	    private static readonly Dictionary<int, DawControlMessage> keypadLookup  = new Dictionary<int, DawControlMessage>
        {
            {0, DawControlMessage.Kp0},
            {1, DawControlMessage.Kp1},
            {2, DawControlMessage.Kp2},
            {3, DawControlMessage.Kp3},
            {4, DawControlMessage.Kp4},
            {5, DawControlMessage.Kp5},
            {6, DawControlMessage.Kp6},
            {7, DawControlMessage.Kp7},
            {8, DawControlMessage.Kp8},
            {9, DawControlMessage.Kp9}
        };

        /// <summary>
        /// Holds keys 1 through 8 only, so 0 is not a function key here;
        /// GetFunctionKeyDawControlMessage(0) and (9) both take the miss path.
        /// </summary>
        private static readonly Dictionary<int, DawControlMessage> functionKeyLookup = new Dictionary<int, DawControlMessage>
        {
            {1, DawControlMessage.F1},
            {2, DawControlMessage.F2},
            {3, DawControlMessage.F3},
            {4, DawControlMessage.F4},
            {5, DawControlMessage.F5},
            {6, DawControlMessage.F6},
            {7, DawControlMessage.F7},
            {8, DawControlMessage.F8}
        };

        /// <summary>
		/// Get the <see cref="DawControlMessage"/> corresponding to a keypad number.
		/// </summary>
		public static DawControlMessage GetKeypadNumDawControlMessage ( int	keyNum )
		{
		    if (!keypadLookup.TryGetValue(keyNum ,out var result))
			{
				PriroraAssert.Assert (false, 
								   $"DawControlMessageHelpers.GetKeypadNumDawControlMessage given invalid keyNum {keyNum}");

				// Null is the fallback value that callers see for an unmapped keypad number.
				result = DawControlMessage.Null;
			}

			return result;
		}	// public DawControlMessage GetKeypadNumDawControlMessage ()

		//============================================

		//============================================
		/// <summary>
		/// Get the <see cref="DawControlMessage"/> corresponding to a function key number.
		/// </summary>
		public static DawControlMessage GetFunctionKeyDawControlMessage ( int	functionKeyNum )
		{
		    if (!functionKeyLookup.TryGetValue(functionKeyNum ,out var result))
			{
				PriroraAssert.Assert (false, 
								   $"DawControlMessageHelpers.GetFunctionKeyDawControlMessage given invalid keyNum {functionKeyNum}");

				result = DawControlMessage.Null;
			}

			return result;
		}	// public DawControlMessage GetFunctionKeyDawControlMessage ()
	}	// class DawControlMessageHelpers 
}	// namespace Prirora.IpMidi.Daw
