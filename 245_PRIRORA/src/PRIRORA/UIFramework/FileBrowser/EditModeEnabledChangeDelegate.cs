using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Delegate signature for a callback that can be called when a View enables or disables its Edit Mode. Passes
    /// the new value of Edit Mode.
    /// </summary>
    public delegate void EditModeEnabledChangeDelegate(bool editEnabled);
}
