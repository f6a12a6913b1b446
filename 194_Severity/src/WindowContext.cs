/*
 * Formats timestamps as 24-hour text with literal colons, whatever the culture.
 */
using System;

namespace PRIRORA.Severity
{
    public static class WindowContext
    {
        public static string ReplaceCondition(DateTime dateTime) => dateTime.ToString(@"yyyy-MM-dd HH\:mm\:ss");
    }
}
