/*
 * Translates a keypad digit or a function-key number into its DawControlMessage through two fixed
 * lookup tables, asserting and returning DawControlMessage.Null when the number has no entry.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
	public static class DawControlMessageHelpers
	{
		private static readonly Dictionary<int, DawControlMessage> keypadNumToMsgMap = new()
		{
			{ 0, DawControlMessage.Kp0 },
			{ 1, DawControlMessage.Kp1 },
			{ 2, DawControlMessage.Kp2 },
			{ 3, DawControlMessage.Kp3 },
			{ 4, DawControlMessage.Kp4 },
			{ 5, DawControlMessage.Kp5 },
			{ 6, DawControlMessage.Kp6 },
			{ 7, DawControlMessage.Kp7 },
			{ 8, DawControlMessage.Kp8 },
			{ 9, DawControlMessage.Kp9 }
		};

		/// <summary>
		/// Valid keyNum is 0 to 9. For example, 7 returns Kp7, while 10 or -1 fails the assert and,
		/// if execution continues, yields Null.
		/// </summary>
		public static DawControlMessage GetKeypadNumDawControlMessage(int keyNum)
		{
			if (!keypadNumToMsgMap.TryGetValue(keyNum, out var dawControlMessage))
			{
				PriroraAssert.Assert(false, "DawControlMessageHelpers.GetKeypadNumDawControlMessage given invalid keyNum "+keyNum);
				dawControlMessage = DawControlMessage.Null;
			}

			return dawControlMessage;
		}

		private static readonly Dictionary<int, DawControlMessage> functionKeyToMsgMap = new()
		{
			{ 1, DawControlMessage.F1 },
			{ 2, DawControlMessage.F2 },
			{ 3, DawControlMessage.F3 },
			{ 4, DawControlMessage.F4 },
			{ 5, DawControlMessage.F5 },
			{ 6, DawControlMessage.F6 },
			{ 7, DawControlMessage.F7 },
			{ 8, DawControlMessage.F8 }
		};

		/// <summary>
		/// Function keys are numbered from 1, so valid input is 1 to 8; both 0 and 9 fall through
		/// to the assert and Null.
		/// </summary>
		public static DawControlMessage GetFunctionKeyDawControlMessage(int functionKeyNum)
		{
			if (!functionKeyToMsgMap.TryGetValue(functionKeyNum, out var dawControlMessage))
			{
				PriroraAssert.Assert(false, "DawControlMessageHelpers.GetFunctionKeyDawControlMessage given invalid keyNum "+functionKeyNum);
				dawControlMessage = DawControlMessage.Null;
			}

			return dawControlMessage;
		}
	}
}
