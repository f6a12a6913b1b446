/*
 * Formats a DateTime as year-month-day and 24-hour time, with escaped colons kept literal.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
	public static class TextFile
	{
		public static string LoadCommand(DateTime dateTime)
		{
			return dateTime.ToString("yyyy-MM-dd HH\\:mm\\:ss");
		}
	}
}
