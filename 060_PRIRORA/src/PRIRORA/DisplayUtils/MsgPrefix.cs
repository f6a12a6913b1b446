/*
 * Looks up the text to put in front of a message from the message's runtime type, and returns an
 * empty string for any type that has no entry.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    public static class MsgPrefix
    {
        #region Fields

        private static readonly Dictionary<Type, String> prefixes =
            new Dictionary<Type, String>
            {
                { typeof(ErrorMsgEventArgs), "ERROR: " },
                { typeof(WarningMsgEventArgs), "Warning: " },
                { typeof(DebugMsgEventArgs), "Debug: " },
                { typeof(DebugErrorMsgEventArgs), "DEBUG: " },
            };

        #endregion
        #region Methods

        public static string GetMsgPrefix(MsgEventArgs msg)
        {
            String prefix = String.Empty;
            String matchingPrefix;
            // Keys are matched by exact runtime type, not by inheritance, so a type derived from a
            // listed one gets no prefix; a null msg throws here.
            if (prefixes.TryGetValue(msg.GetType(), out matchingPrefix))
            {
                prefix = matchingPrefix;
            }
            return prefix;
        }

        #endregion
    }
}
