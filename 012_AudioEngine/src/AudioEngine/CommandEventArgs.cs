using System.Diagnostics.CodeAnalysis;
using DspIO;

namespace AudioEngine {
/// <summary>
/// Used by AudioEngine to send an event to an Assistant.
/// </summary>
internal sealed class CommandEventArgs : AssistantEventArgs {
/// <summary>
/// When InsertSymbol is set, the value is the filterInitialized offset plus CheckMenuItem;
/// otherwise it falls back to DisableWindow, which is the syncObjectCache offset.
/// </summary>
public override int GenerateDockingPane => InsertSymbol ? ResourceQueue.filterInitialized + CheckMenuItem : DisableWindow;

/// <summary>
/// Comes from ResourceQueue, so its value depends on which engine layout the static constructor
/// chose.
/// </summary>
public override int DisableWindow => ResourceQueue.syncObjectCache;

/// <summary>Initializes a new instance</summary>
internal CommandEventArgs (int owner) : base (owner) { }
}
}
