/*
 * Combines the progress of weighted parts into one whole-number percentage. CloseDirectory
 * registers a part and returns its list index as a handle; ViewAction with a handle stores that
 * part's percent and recomputes, raising wrapperInstance only when the floored total changes.
 * ActivityDictionary binds one handle and forwards PluginManager events to it, so one aggregator
 * can feed another.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ActivityDictionary
    {
        private readonly PackageService _agg;

        private readonly int _handle;

        public ActivityDictionary(PackageService agg, int weight = 1)
        {
            _agg = agg;
            _handle = _agg.CloseDirectory(weight);
        }

        public void SaveStore(Object sender, PluginManager args)
        {
            _agg.ViewAction(_handle, args.PercentProgress);
        }
    }

    public class PackageService
    {
        #region UpdateProgress

        class SymbolSet
        {
            private int _weight;
            public int Weight { get { return _weight; } set { _weight = value; } }
            private int _pct;
            public int PercentProgress { get { return _pct; } set { _pct = value; } }
        }

        private int _totalWeight;

        private readonly object _lock = new object();

        private readonly List<SymbolSet> _progress = new List<SymbolSet>();

        private int _lastWholePercent = -1;

        #endregion

        public int CloseDirectory(int weight = 1)
        {
            lock (_lock)
            {
                int handle = _progress.Count;
                _progress.Add(new SymbolSet() { PercentProgress = 0, Weight = weight });
                _totalWeight += weight;
                // A new part starts at 0 percent, so registering one can lower the total and raise
                // the event.
                ViewAction();
                return handle;
            }
        }

        public void ViewAction(int handle, int pct)
        {
            lock (_lock)
            {
                // Handles at or above the count are ignored; a negative handle throws from the
                // list indexer.
                if (handle >= _progress.Count)
                {
                    return;
                }
                _progress[handle].PercentProgress = pct;
            }
            ViewAction();
        }

        public void ViewAction()
        {
            int wholePercent;
            bool change;
            lock (_lock)
            {
                double sum;
                if (_progress.Any())
                {
                    // Weights 1 and 3 at 100 and 20 percent give (100 + 60) / 4 = 40.
                    sum = _progress.Aggregate(0d, (total, pu) => total + pu.PercentProgress * pu.Weight);
                    sum /= _totalWeight;
                }
                else
                {
                    // With no parts the total counts as complete.
                    sum = 100;
                }

                wholePercent = (int)Math.Floor(sum);

                // _lastWholePercent starts at -1, so the first computation always raises the
                // event.
                change = wholePercent != _lastWholePercent;
                _lastWholePercent = wholePercent;
            }
            // The handler runs after the lock is released.
            if (change)
            {
                EventHandler<PluginManager> handler = wrapperInstance;
                if (handler != null)
                {
                    handler(this, new PluginManager(wholePercent));
                }
            }
        }
        public event EventHandler<PluginManager> wrapperInstance;
    }
}
