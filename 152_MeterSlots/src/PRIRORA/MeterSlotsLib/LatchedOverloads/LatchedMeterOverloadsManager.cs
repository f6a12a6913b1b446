/*
 * Keeps the set of currently latched meter overloads, at most one per MeterEntry, and reports
 * whether any remain. Overloads arrive through the cache's OverloadActivated event and leave
 * through the two clear methods. Every change to the dictionary happens under one lock and ends
 * with a call to the updater passing Count > 0. The constructor also registers an Overloads
 * command level whose Reset and Show commands call back into this manager.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib.LatchedOverloads
{
    public class LatchedMeterOverloadsManager
    {
        private readonly ILatchedMeterOverloadsCache _overloadCache;
        private readonly object _syncObject = new object();
        private readonly Dictionary<MeterEntry, ILatchedMeterOverload> _overloads = new Dictionary<MeterEntry, ILatchedMeterOverload>();
        private readonly IGlobalLatchedOverloadsUpdater _updater;

        public LatchedMeterOverloadsManager(ILatchedMeterOverloadsCache overloadCache,
            IGlobalLatchedOverloadsUpdater updater)
        {
            _overloadCache = overloadCache;
            _updater = updater;

            // Subscribed here and never removed, so the cache keeps this manager reachable for as
            // long as the cache lives.
            _overloadCache.OverloadActivated += OverloadActivated;

            // The invoker is not stored; the commands it registers hold delegates to it, and
            // through it to this manager.
            new ActivatorInvoker(this);
        }

        private void OverloadActivated(object sender, LatchedMeterOverloadEventArgs e)
        {
            lock (_syncObject)
            {
                // A repeated activation for an entry already latched is ignored, so the first
                // overload object stays and the updater is not called again.
                if (!_overloads.ContainsKey(e.Overload.Entry))
                {
                    _overloads.Add(e.Overload.Entry, e.Overload);
                    UpdateOverloadState();
                }
            }
        }

        public void ClearLatchedOverloads(IReadOnlyCollection<MeterEntry> overloadMeterEntries)
        {
            lock (_syncObject)
            {
                foreach (var overloadMeterEntry in overloadMeterEntries)
                {
                    // Entries not currently latched are skipped; ClearOverload runs before removal
                    // so each latched object is reset before it is dropped.
                    if (_overloads.TryGetValue(overloadMeterEntry, out var overload))
                    {
                        overload.ClearOverload();
                        _overloads.Remove(overloadMeterEntry);
                    }
                }

                // Called even when no entry matched, so an empty list still re-sends the current
                // state to the updater.
                UpdateOverloadState();
            }
        }

        public void ClearAllLatchedOverloads()
        {
            lock (_syncObject)
            {
                // The dictionary is cleared only after this loop, since changing it while
                // enumerating its values would throw.
                foreach (var overload in _overloads.Values)
                {
                    overload.ClearOverload();
                }

                _overloads.Clear();
                UpdateOverloadState();
            }
        }

        private void UpdateOverloadState()
        {
            // Runs inside each caller's lock, so the flag matches the dictionary at that moment.
            _updater.UpdateOverloadState(_overloads.Count > 0);
        }

        private class ActivatorInvoker
        {
            private readonly LatchedMeterOverloadsManager _manager;

            public ActivatorInvoker(LatchedMeterOverloadsManager manager)
            {
                _manager = manager;

                // Uses the shared interpreter instance; the Overloads level is found by name or
                // created if absent.
                var overloadsSubFolder = Singleton<Interp>.Instance.FindOrAddLevel("Overloads", "Meter Overload Control");
                overloadsSubFolder.AddCmd(new Cmd("Reset", "Reset All Overloads", ResetOverloads));
                overloadsSubFolder.AddCmd(new Cmd("Show", "Show All Overloads", ShowOverloads));
            }

            private void ResetOverloads()
            {
                _manager.ClearAllLatchedOverloads();
            }

            private void ShowOverloads()
            {
                _manager.ShowActiveOverloads();
            }

        }

        private void ShowActiveOverloads()
        {
            lock (_syncObject)
            {
                foreach (var overload in _overloads.Values)
                {
                    // Prints each entry through its string conversion, one per line, while holding
                    // the lock.
                    System.Console.WriteLine($"{overload.Entry}");
                }
            }
        }
    }
}
