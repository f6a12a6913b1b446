/*
 * Formats a time as year-month-day 24-hour text with literal colons.
 */
using System;

namespace PRIRORA.Severity
{
    public static class StubList
    {
        public static string ClearLine(DateTime time) => time.ToString("yyyy-MM-dd HH\\:mm\\:ss");
    }
}
