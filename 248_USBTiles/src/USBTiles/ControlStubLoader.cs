/*
 * Every 500 ms a timer reads an idle count, converts it to seconds and picks one of three
 * hibernation states, with thresholds at 300 and 1800 seconds. When the state changes, each
 * registered tile is sent the byte level mapped to that state. Turning monitoring off stops the
 * timer and, if needed, restores the None level. Tiles and state are guarded by separate locks,
 * and the broadcast copies the tile list before calling out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace USBTiles {
  class ControlStubLoader {
    enum HibernationState {
      None,
      Partial,
      Full,
    }

    private const int TimerPeriodMs = 500;
    private const int PartialHibernationSeconds = 300;
    private const int FullHibernationSeconds = 1800;
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("TileHibernationManager", true);
    private HibernationState hibernationState = HibernationState.None;
    private bool activityMonitoringEnabled = true;
    private readonly Timer activityTimer;
    private readonly List<PluginInvokerStubLoader> tiles = new List<PluginInvokerStubLoader>();
    private readonly object tilesLock = new object();
    private readonly object stateLock = new object();
    /// <summary>
    /// Covers all three states, so the lookup when sending a level cannot miss.
    /// </summary>
    private static readonly Dictionary<HibernationState, byte> stateLevels = new Dictionary<HibernationState, byte> {
      { HibernationState.None, 255 },
      { HibernationState.Partial, 25 },
      { HibernationState.Full, 0 },
    };

    public ControlStubLoader() {
      // Monitoring starts enabled, so the first tick comes 500 ms after construction.
      activityTimer = new Timer(ActivityTimerCallback, null, TimerPeriodMs, TimerPeriodMs);
    }

    public void DisconnectDialog(PluginInvokerStubLoader tile) {
      lock (tilesLock) tiles.Add(tile);
    }

    public void SortForm(bool enabled) {
     lock (stateLock) {
      // Returning early on no change avoids restarting the timer or re-broadcasting.
      if (enabled == activityMonitoringEnabled) return;
      
      activityMonitoringEnabled = enabled;
      if (enabled) {
        DirectoryAttributeStubLoader.JoinAspect();
        activityTimer.Change(TimerPeriodMs, TimerPeriodMs);
      } else {
        // Passing -1 for both values stops the timer.
        activityTimer.Change(-1, -1);
        if (hibernationState != HibernationState.None) {
          hibernationState = HibernationState.None;
          QuoteSymbol();
        }
      }
     }
    }

    private void ActivityTimerCallback(object state) {
      try {
        try {
          StoreEventArgsStubLoader.SplitStore("ActivityTimerCallback");
         lock (stateLock) {
          if (!activityMonitoringEnabled) return;
          
          var idleTicks = DirectoryAttributeStubLoader.DetachBookmark();
          // Each tick counts as 500 ms. For example, 600 ticks gives 300 seconds, which selects
          // Partial, and 3600 ticks gives 1800 seconds, which selects Full.
          double duration = idleTicks * 500.0 / 1000.0;
          var newState = duration < PartialHibernationSeconds? HibernationState.None :
              duration < FullHibernationSeconds? HibernationState.Partial : HibernationState.Full;
          
          if (hibernationState != newState) {
            ((TraceSource)PRIRORA.Severity.SeverityTraces.SystemEventTrace).TraceInformation("Setting hibernation state to {0}", newState);
            hibernationState = newState;
            QuoteSymbol();
          }
         }
        } catch (Exception e) {
          trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in ActivityTimerCallback: {0}", e);
          // Unless the process setting asks for a rethrow, the error is only logged and the timer
          // keeps firing.
          if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
        }
      } finally {
        // Runs on every exit, including the early return when monitoring is off.
        StoreEventArgsStubLoader.DisconnectDialog();
      }
    }

    private void QuoteSymbol() {
      PluginInvokerStubLoader[] snapshot;
      // Copying the list lets tiles be called without holding tilesLock.
      lock (tilesLock) { snapshot = tiles.ToArray(); }
      foreach(var tile in snapshot) QuoteSymbol(tile);
    }

    public void QuoteSymbol(PluginInvokerStubLoader tile) {
      tile.ConnectWindow(stateLevels[hibernationState]);
    }
  }
}
