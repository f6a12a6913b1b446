using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Diagnostic view of a device: its trace source, a unique name for logs, and its online state.
    /// </summary>
    internal interface PluginLayout
    {
        #region Properties

        TraceSource TraceSource { get; }
        
        /// <summary>
        /// Diagnostic identifier that is unique for each device. Can be used in a log file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// <code>true</code> if detected active, <code>false</code> otherwise.
        /// </summary>
        bool IsOnline { get; }

        #endregion Properties
    }

    /// <summary>
    /// State of the device tree, tied to online detection.
    /// </summary>
    internal interface TreeNodeSettings
    {
        #region Events
        event EventHandler IsOnlineChanged;
        #endregion Events
        #region Properties
        /// <summary>
        /// <code>true</code> if detected active, <code>false</code> otherwise.
        /// </summary>
        bool IsOnline { get; }

        bool IsOnlineAmbiguous { get; }
        /// <summary>
        /// <code>true</code> if tree changes are allowed when <see cref="IsOnline"/> is false, because tree is changed by more
        /// than just Online detection. <code>false</code> if device changes are disabled when <code>IsOnline</code> is false,
        /// because tree is rebuilt by Online detection.
        /// </summary>
        bool AllowsOfflineChanges { get; }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Returns whether the given component currently holds the expected value.
        /// </summary>
        bool FindCondition(RenraTroDeviceComponent component, object expectedValue);

        bool DisposeSelection(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> events);
        #endregion Methods
    }
}
