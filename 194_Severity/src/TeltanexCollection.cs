/*
 * Formats a time as yyyy-MM-dd HH:mm:ss, with colons escaped against culture separators.
 */
namespace PRIRORA.Severity
{
    using System;

    public static class TeltanexCollection
    {
        public static string InsertLine(DateTime time)
        {
            return time.ToString(@"yyyy-MM-dd HH\:mm\:ss");
        }
    }
}
