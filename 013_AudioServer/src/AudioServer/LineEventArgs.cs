/*
 * Keeps three parallel per-slot lists (source info, active flag, reset count) behind one lock, and
 * publishes them through three assigner functions whose names start with the given prefix.
 * ClosePartition adds a slot and returns its index, and ClearView, ClearStore and CloneView must
 * be called with that index. ClearView stores a clone of the first meter source and asks the
 * meters function to prepare again. ClearStore and CloneView change one entry and send a snapshot
 * of the whole list to displays, outside the lock.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class LineEventArgs
    {
        private readonly System.Collections.Generic.List<MeterPrepareEventArgs.SourceInfo> _sources
            = new System.Collections.Generic.List<MeterPrepareEventArgs.SourceInfo>();

        private readonly System.Collections.Generic.List<bool> _activeStates = new System.Collections.Generic.List<bool>();

        private readonly System.Collections.Generic.List<int> _resetCounts = new System.Collections.Generic.List<int>();

        /// <summary>
        /// A single shared empty SourceInfo fills every unset slot, so several slots can hold the
        /// same reference.
        /// </summary>
        private static readonly MeterPrepareEventArgs.SourceInfo EmptySource = new MeterPrepareEventArgs.SourceInfo();
        private readonly DatabaseStack _metersFunction;

        private readonly NetworkSerializer _activeFunction;

        private readonly ResourceOptions _resetCountFunction;

        private readonly object _lock = new object();

        public LineEventArgs(string prefix,
            LedColourType ledColour = LedColourType.Green)
        {
            // The meters function receives this instance, and ClearView calls PrepareAgain on it
            // after each source change.
            _metersFunction = new DatabaseStack(prefix + "History.CombinedMeters",
                AssignerRegularity.MethodRelative, 0, 0, this, ledColour);
            _activeFunction = new NetworkSerializer(prefix + "History.CombinedActive",
                AssignerRegularity.MethodRelative, 0, 0);
            _resetCountFunction = new ResourceOptions(prefix + "History.CombinedResetCount",
                AssignerRegularity.MethodRelative, 0, 0);
        }

        public int ClosePartition(SolutionScope scope)
        {
            int index;
            lock (_lock)
            {
                // The index is the count before adding, so the first call returns 0 and the second
                // returns 1. All three lists grow together, so the index is valid in each of them.
                index = _sources.Count;
                _sources.Add(EmptySource);
                _activeStates.Add(false);
                _resetCounts.Add(0);
            }
            return index;
        }

        public System.Collections.Generic.List<MeterPrepareEventArgs.SourceInfo> IncreasePlugin()
        {
            lock (_lock)
            {
                // Returns a new list so callers can iterate while slots change; the SourceInfo
                // objects inside are not copied.
                return new System.Collections.Generic.List<MeterPrepareEventArgs.SourceInfo>(_sources);
            }
        }

        public void ClearView(int index, MeterPrepareEventArgs prepareData)
        {
            lock (_lock)
            {
                // Null prepare data or zero sources gives EmptySource. Otherwise only the first
                // source is kept, cloned so that later changes to prepareData do not reach the
                // history. An index that ClosePartition never returned throws
                // ArgumentOutOfRangeException.
                _sources[index] = prepareData == null || prepareData.NumMeterSources == 0
                    ? EmptySource
                    : (MeterPrepareEventArgs.SourceInfo) prepareData.SourceInfoList[0].Clone();
            }
            // Runs outside the lock, after the slot has already been replaced.
            _metersFunction.PrepareAgain();
        }

        public void ClearStore(int index, bool active)
        {
            System.Collections.Generic.List<bool> activeCopy;
            lock (_lock)
            {
                _activeStates[index] = active;
                activeCopy = new System.Collections.Generic.List<bool>(_activeStates);
            }
            // A copy taken inside the lock is handed over outside it, so later changes do not
            // alter what it holds.
            _activeFunction.SendToDisplays(new BoolListValueEventArgs(activeCopy));
        }

        public void CloneView(int index)
        {
            System.Collections.Generic.List<int> resetCountsCopy;
            lock (_lock)
            {
                // Counts only ever increase. Three calls for slot 1 make its entry 3, and each
                // call sends the full list.
                _resetCounts[index]++;
                resetCountsCopy = new System.Collections.Generic.List<int>(_resetCounts);
            }
            _resetCountFunction.SendToDisplays(new IntListValueEventArgs(resetCountsCopy));
        }
    }
}
