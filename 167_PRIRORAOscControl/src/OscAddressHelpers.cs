using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.OscControl
{
    public static class OscAddressHelpers
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OscAddressHelpers", SourceLevels.Warning);

        private const char FirstChar = '/';
        /// <summary>
        /// Space and characters with special meaning in OSC patterns, type tags and bundles are
        /// rejected, so accepted addresses are literal paths.
        /// </summary>
        private static readonly HashSet<char> s_invalidChars = new HashSet<char>
        {
            ' ', '#', '*', ',', '?', '[', ']', '{', '}'
        };

        /// <summary>
        /// True if the argument is a valid OSC address string in the context of our application, false if not.
        /// Does not guarantee that you will be able to connect to it.
        /// </summary>
        /// <returns>True if valid, false if not.</returns>
        public static bool IsValidAddressString(string address)
        {
            // Null or empty input fails here, before address[0] is read below.
            if (string.IsNullOrEmpty(address))
                return false;

            //scan the string for bad characters
            foreach (char oscAddressChar in address)
            {
                if (s_invalidChars.Contains(oscAddressChar))
                {
                    s_trace.TraceEvent(TraceEventType.Information, "Invalid char found in OSC address string.");
                    return false;
                }
            }

            //check the first character is a forward slash
            if (!address[0].Equals(FirstChar))
            {
                s_trace.TraceEvent(TraceEventType.Information, "OSC address must begin with a '/'.");
                return false;
            }

            return true;
        }
    }
}
