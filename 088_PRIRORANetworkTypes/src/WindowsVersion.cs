/*
 * Windows versions with display names: Unknown is 0 and the default, and Windows 10 is 1.
 */
using System.ComponentModel;
using System.Reflection;

namespace PRIRORA.NetworkTypes
{
    [Obfuscation(Exclude = true)]
    public enum WindowsVersion
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Windows 10")]
        Windows10 = 1
    }
}
