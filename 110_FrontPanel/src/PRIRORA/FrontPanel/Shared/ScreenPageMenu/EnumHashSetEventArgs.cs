using System;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Shared.ScreenPageMenu
{
    /// <summary>
    /// A menu level's allowed values, as they stand after a change.
    /// </summary>
    public class EnumHashSetEventArgs<TEnum> : EventArgs where TEnum : struct, Enum
    {
        public EnumHashSetEventArgs(HashSet<TEnum> enumHashSet)
        {
            EnumHashSet = enumHashSet;
        }

        public HashSet<TEnum> EnumHashSet { get; }
    }
}
