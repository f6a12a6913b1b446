using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Something that can be enabled or disabled, telling of each change.
    /// </summary>
    public interface IHasEnabledState
    {
        bool IsEnabled { get; set; }

        event EventHandler IsEnabledChanged;
    }
}
