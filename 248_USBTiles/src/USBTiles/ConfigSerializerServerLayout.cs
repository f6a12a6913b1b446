/*
 * Watches idle time and moves a set of registered tiles between three hibernation states. A timer
 * fires every 500 ms, reads an idle tick count, maps it to a state using the 300 s and 1800 s
 * thresholds, and on a change sends that state's level byte to every tile through EnablePane.
 * DisableWindow starts or stops the timer, and stopping resets the state to None. stateLock guards
 * the state and the active flag, and tilesLock guards only the tile list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace USBTiles {
    class ConfigSerializerServerLayout {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TileHibernationManager", true);
        private enum HibernationState {
            None,
            Partial,
            Full
        }
        private static readonly Dictionary<HibernationState, byte> levelByState = new Dictionary<HibernationState, byte>{{HibernationState.None, 0xff},
                {HibernationState.Partial, 0x19},
                {HibernationState.Full, 0x0}};
        private readonly List<WindowResolverServerLayout> tiles = new List<WindowResolverServerLayout>();
        private readonly object tilesLock = new object();
        private readonly object stateLock = new object();

        const int timerPeriodMs = 500, partialThresholdSeconds = 300, fullThresholdSeconds = 1800;
        private HibernationState state;
        public void GenerateDockingPane(WindowResolverServerLayout tile) {
            // A new tile receives no level here; it is only updated on the next state change or by
            // a direct SortReference call.
            lock(tilesLock) tiles.Add(tile);
        }
        private bool active;
        private readonly Timer activityTimer;
        public ConfigSerializerServerLayout() {
            state = HibernationState.None;
            active = true;
            activityTimer = new Timer(ActivityTimerCallback, null, timerPeriodMs, timerPeriodMs);
        }
        public void DisableWindow(bool enable) {
            lock(stateLock) {
                // Repeated calls with the current value do nothing, so the timer is never
                // restarted twice.
                if(enable == active) return;
                active = enable;
                if(enable) {
                    AddinQueueServerLayout.DeployIcon();
                    activityTimer.Change(timerPeriodMs, timerPeriodMs);
                } else {
                    activityTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    if(state != HibernationState.None) {
                        state = HibernationState.None;
                        ApplyStateToAll();
                    }
                }
            }
        }

        private void ActivityTimerCallback(object timerState) {
            try {
                ToolbarEventArgsServerLayout.DisableWindow("ActivityTimerCallback");
                lock(stateLock) {
                    // The timer may already have fired before being stopped, so this check under
                    // stateLock keeps a late callback from changing the state.
                    if(!active) return;

                    int idleTicks = AddinQueueServerLayout.SearchPartition();
                    // The count is treated as a number of 500 ms periods: 700 ticks gives 350 s,
                    // which is at least 300 and under 1800, so the state becomes Partial.
                    double idleSeconds = idleTicks * (double)timerPeriodMs/1000.0;
                    HibernationState newState = idleSeconds < partialThresholdSeconds ? HibernationState.None :
                        idleSeconds < fullThresholdSeconds ? HibernationState.Partial : HibernationState.Full;
                    if(state != newState) {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("Setting hibernation state to {0}", newState);
                        state = newState;
                        ApplyStateToAll();
                    }
                }
            } catch(Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in ActivityTimerCallback: {0}", ex);
                // Otherwise the error is only logged, and the timer keeps firing.
                if(ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            } finally {
                // This call pairs with the DisableWindow call at the start of the callback and
                // runs even when an exception is thrown.
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        private void ApplyStateToAll() {
            WindowResolverServerLayout[] snapshot;
            // EnablePane runs on a copy outside tilesLock, so tiles can still be added while
            // levels are applied.
            lock(tilesLock) snapshot = tiles.ToArray();
            foreach(WindowResolverServerLayout tile in snapshot) SortReference(tile);
        }
        public void SortReference(WindowResolverServerLayout tile) {
            tile.EnablePane(levelByState[state]);
        }
    }
}
