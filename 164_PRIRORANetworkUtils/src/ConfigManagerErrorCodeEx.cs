/*
 * Converts a raw uint to ConfigManagerErrorCode, mapping any value without a named member to
 * UnknownWmiValue.
 */
using System;

namespace PRIRORA.NetworkUtils
{
    public static class ConfigManagerErrorCodeEx
    {
        public static ConfigManagerErrorCode GetConfigManagerErrorCode(this uint val)
        {
            var ec = (ConfigManagerErrorCode)val;

            return Enum.IsDefined(typeof (ConfigManagerErrorCode), ec)
                ? ec
                : ConfigManagerErrorCode.UnknownWmiValue;
        }
    }
}
