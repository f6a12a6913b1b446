/*
 * Formats log timestamps as yyyy-MM-dd HH:mm:ss, with the colons escaped so they stay literal.
 */
using System;

namespace PRIRORA.Severity
{
public static class LogTimeFormatter
{
    public static string Format(DateTime time)
    {
        return time.ToString("yyyy-MM-dd HH\\:mm\\:ss");
    }
}
}
