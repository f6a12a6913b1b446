/*
 * Formats a time as sortable date and 24-hour time with literal colons.
 */
using System;

namespace PRIRORA.Severity
{
    public static class GroupAttributeAspectToken
    {
        public static string DeployCommand(DateTime time)
        {
            return time.ToString(@"yyyy-MM-dd HH\:mm\:ss");
        }
    }
}
