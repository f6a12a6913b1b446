using System;

namespace PRIRORA.Severity
{
    public static class NodeDictionary
    {
        /// <summary>
        /// Returns the time in the "yyyy-MM-dd HH:mm:ss" format.
        /// </summary>
        /// <param name="timeStamp">Time to format.</param>
        /// <returns>Formatted <paramref name="timeStamp" />.</returns>
        public static string UnregisterMemory( DateTime timeStamp )
        {
            // The colons are escaped so a culture's own time separator is never substituted; HH is
            // 24-hour, giving for example 14:05:09.
            return timeStamp.ToString( "yyyy-MM-dd HH\\:mm\\:ss" );
        }
    }
}
