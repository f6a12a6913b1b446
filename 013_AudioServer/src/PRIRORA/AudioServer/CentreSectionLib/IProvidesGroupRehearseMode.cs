using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.AudioServer.CentreSectionLib;

/// <summary>
/// Provides control over a specific group rehearse mode.
/// </summary>
public interface IProvidesGroupRehearseMode
{
    /// <summary>
    /// Function ID for group rehearse mode.
    /// </summary>
    FunctionId FunctionId { get; }

    /// <summary>
    /// The number for the group rehearse mode.
    /// </summary>
    int GroupRehearseNumber { get; }

    /// <summary>
    /// True iff group rehearse mode is enabled.
    /// </summary>
    bool GroupRehearseMode { get; set; }

    /// <summary>
    /// Event fired when the group rehearse mode is changed.
    /// </summary>
    event EventHandler GroupRehearseModeChanged;
}
