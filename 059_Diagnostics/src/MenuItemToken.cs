/*
 * Collects named events into timed snapshots. While the timer runs, SortVector records each name
 * into the current DomainHelper and into a name set. Every tick, TakeSnapshot swaps in a new
 * helper from DomainHelper.DetachView and stores the old one, stamped with DateTime.Now, as a
 * FormSettings. QuoteStub picks a recorded name by substring and sums its JoinXmlFile counts per
 * snapshot time, and ReplaceToolbar frees everything. Separate locks guard current, snapshots and
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

using Timer = System.Timers.Timer;

namespace PRIRORA.Diagnostics
{
    sealed class MenuItemToken
    {
        /// <summary>
        /// The timer is created stopped and only runs after ShowDevice. AutoReset makes it fire
        /// repeatedly every interval. An interval of 0 makes the Timer constructor throw.
        /// </summary>
        public MenuItemToken(uint interval)
        {
            intervalMs = interval;
            Timer t = new Timer(intervalMs)
            {
                AutoReset = true
            };
            timer = t;
            timer.Elapsed += OnTimerElapsed;
        }
        public uint SearchComponent
        {
            get
            {
                return intervalMs;
            }
            // A running timer is stopped and restarted around the change, so the new interval
            // counts from now. Setting the same value does nothing.
            set
            {
                if (intervalMs == value)
                    return;

                intervalMs = value;
                bool bWasOn = UncheckRegistry;
                if (bWasOn)
                    SaveStub();
                timer.Interval = intervalMs;
                if (bWasOn)
                    ShowDevice();

            }
        }
        public bool UncheckRegistry
        {
            get
            {
                return timer.Enabled;
            }

        }
        /// <summary>
        /// Returns false and changes nothing if the timer is already running. SaveStub mirrors this
        /// for an already stopped timer.
        /// </summary>
        public bool ShowDevice()
        {
            if (UncheckRegistry)
                return false;

            timer.Start();
            return true;
        }
        public bool SaveStub()
        {
            if (!UncheckRegistry)
                return false;

            timer.Stop();
            return true;
        }
        /// <summary>
        /// Takes the snapshots lock and then currentLock, freeing every stored helper and the
        /// current one before the name set is cleared.
        /// </summary>
        public void ReplaceToolbar()
        {
            lock (snapshots)
            {
                foreach (DomainHelper domainHelper in snapshots.Select(snapshot => snapshot.MethodCalls))
                {
                    domainHelper.Free();
                }
                snapshots.Clear();
                lock (currentLock)
                {
                    current.Free();
                }
            }
            
            lock (names)
            {
                names.Clear();
            }

        }

        /// <summary>
        /// Names are recorded only while the timer runs. Otherwise nothing is stored and false is
        /// returned.
        /// </summary>
        public bool SortVector(string name)
        {
            if (!UncheckRegistry)
                return false;

            lock (currentLock)
            {
                current.UpdatePath(name);
            }

            lock( names )
            {
                if( !names.Contains( name ) )
                    names.Add( name );
            }

            return true;
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it without holding the
        /// lock.
        /// </summary>
        public string[] ClearPlugin
        {
            get
            {
                string[] cl;
                lock( names )
                    cl = names.ToArray();

                return cl;
            }
        }

        /// <summary>
        /// The match is the first recorded name containing search, in HashSet order. With no match,
        /// foundName is empty and an empty dictionary is returned.
        /// </summary>
        public Dictionary<DateTime, uint> QuoteStub(string search, out string foundName)
        {
            string match = search;
            string hit = ClearPlugin.FirstOrDefault(r => r.Contains(match));
            if( hit == null )
            {
                foundName = String.Empty;
                return new Dictionary<DateTime, uint>();
            }
            foundName = hit;
            // Keys are snapshot times; snapshots sharing the same DateTime.Now value have their
            // counts added together.
            lock (snapshots)
            {
                var result = new Dictionary<DateTime, uint>();
                foreach (FormSettings snapshot in snapshots)
                {
                    uint count;
                    result.TryGetValue(snapshot.queryID, out count);
                    result[snapshot.queryID] = count + snapshot.MethodCalls.JoinXmlFile(hit);
                }
                return result;
            }
        }
        

        #region Private Methods

        /// <summary>
        /// The swap happens under currentLock, so each SortVector call lands in exactly one helper.
        /// The FormSettings is built after the lock is released.
        /// </summary>
        private void TakeSnapshot()
        {
            DomainHelper domainHelper;
            lock (currentLock)
            {
                domainHelper = current;
                current = DomainHelper.DetachView();
            }
            
            var cache = new FormSettings(DateTime.Now, domainHelper);

            // Runs on a timer thread and adds under the snapshots lock.
            lock (snapshots)
                snapshots.Add(cache);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Because AutoReset is on, ticks can overlap if a snapshot
        /// takes longer than the interval.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            TakeSnapshot();
        }


        #endregion

        uint intervalMs;
        readonly Timer timer;
        readonly List<FormSettings> snapshots = new List<FormSettings>();

        readonly object currentLock = new object();
        DomainHelper current = DomainHelper.DetachView();

        readonly HashSet<string> names = new HashSet<string>();
    }
}
