/*
 * Gathers names reported through DisconnectEmulator into a current Device. On each tick of a
 * repeating timer, it moves that Device into a timestamped EmulatorQueue sample and starts a fresh
 * one. BuildAddin later finds a recorded name by substring and totals that name's counts across
 * samples, grouped by timestamp. Timer ticks arrive on pool threads, so the current Device, the
 * sample list and the name set each have their own lock. OrderSymbol frees every Device and
 * empties all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    sealed class ComponentLayout
    {
        #region variables and properties...
        uint interval;
        readonly Timer timer;
        /// <summary>
        /// Changing the interval stops a running timer, applies the new value and starts the timer
        /// again; a stopped timer stays stopped.
        /// </summary>
        public uint ReducePane
        {
            get
            {
                return interval;
            }

            set
            {
                // An unchanged value returns early and leaves a running timer's current cycle
                // alone.
                if (interval == value)
                {
                    return;
                }

                interval = value;

                // restart the timer
                var d = ViewEmulator;

                if (d)
                {
                    RebuildForm();
                }

                // The Timer rejects zero, so assigning 0 throws here.
                timer.Interval = interval;

                if (d)
                {
                    FreeSelection();
                }
            }
        }

        /// <summary>
        /// Samples in the order they were taken, guarded by locking the list itself.
        /// </summary>
        readonly List<EmulatorQueue> samples = new List<EmulatorQueue>();

        /// <summary>
        /// Guards only currentDevice, which DisconnectEmulator writes into and TakeSample swaps
        /// out.
        /// </summary>
        readonly object sampleLock = new object();
        Device currentDevice = Device.SortClient();

        public bool ViewEmulator
        {
            get
            {
                return timer.Enabled;
            }
        }

        /// <summary>
        /// Every name recorded since the last OrderSymbol, each kept once.
        /// </summary>
        readonly HashSet<string> names = new HashSet<string>();
        #endregion variables and properties...

        /// <summary>
        /// The interval must be positive, because Timer rejects zero. The timer starts stopped and
        /// runs only after FreeSelection is called.
        /// </summary>
        public ComponentLayout(uint interval)
        {
            // cache reference
            this.interval = interval;

            // create timer 
            timer = new Timer(this.interval)
            {
                AutoReset = true,
            };

            // register timer elapsed function.
            timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
        }

        #region timing control and capture
        public bool FreeSelection()
        {
            if (ViewEmulator)
            {
                return false;
            }

            timer.Start();
            return true;
        }

        public bool RebuildForm()
        {
            if (!ViewEmulator)
            {
                return false;
            }

            timer.Stop();
            return true;
        }

        public void OrderSymbol()
        {
            // samples is locked before sampleLock here. TakeSample never holds both at once, so
            // this nesting cannot deadlock with it. ToArray copies the devices before Free is
            // called on each one.
            lock (samples)
            {
                // dispose all the samples
                foreach (var window in samples.Select(GetDevice).ToArray())
                {
                    window.Free();
                }

                samples.Clear();

                lock (sampleLock)
                {
                    currentDevice.Free();
                    currentDevice = Device.SortClient();
                }
            }

            lock (names)
            {
                names.Clear();
            }
        }

        public bool DisconnectEmulator(string name)
        {
            // Names are recorded only while the timer runs. Otherwise the method returns false and
            // stores nothing.
            if (!ViewEmulator)
            {
                return false;
            }

            lock (sampleLock)
            {
                currentDevice.JoinPage(name);
            }

            lock (names)
            {
                if (!names.Contains(name))
                {
                    names.Add(name);
                }
            }

            return true;
        }

        public string[] AddProcess
        {
            get
            {
                lock (names)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock.
                    return names.ToArray();
                }
            }
        }

        public Dictionary<DateTime, uint> BuildAddin(string search, out string matchedName)
        {
            var x = new NameFilter
            {
                search = search,
            };
            // HashSet order is unspecified, so when several names match, any one of them may be
            // chosen. string.Contains matches case-sensitively, and a null search throws.
            x.matchedName = AddProcess.FirstOrDefault(x.Matches);

            if (x.matchedName == null)
            {
                matchedName = string.Empty;
                return new Dictionary<DateTime, uint>();
            }

            matchedName = x.matchedName;
            // For example, two samples both stamped T, with counts 2 and 3 for the matched name,
            // give {T: 5}.
            lock (samples)
            {
                // Samples that share the same DateTime.Now value are merged, with their counts
                // added together.
                return samples.GroupBy(GetTime).ToDictionary(group => group.Key, group => group.Aggregate(0u, (total, sample) => total + x.Count(sample)));
            }
        }
        #endregion timing control and capture

        #region queuing and dispatch
        void TakeSample()
        {
            Device lastreset;

            // The swap is the only work done under sampleLock. Names added after it go into the
            // next sample.
            lock (sampleLock)
            {
                lastreset = currentDevice;
                currentDevice = Device.SortClient();
            }

            var x = new EmulatorQueue(DateTime.Now, lastreset);

            lock (samples)
            {
                samples.Add(x);
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, which is why TakeSample takes its locks.
        /// </summary>
        void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            TakeSample();
        }
        #endregion queuing and dispatch

        #region utility
        static Device GetDevice(EmulatorQueue sample)
        {
            return sample.MethodCalls;
        }

        static DateTime GetTime(EmulatorQueue sample)
        {
            return sample.previousCaption;
        }
        #endregion utility

        #region private classes
        sealed class NameFilter
        {
            public string matchedName;
            public string search;

            public bool Matches(string name)
            {
                return name.Contains(search);
            }

            /// <summary>
            /// Valid only after BuildAddin has set matchedName.
            /// </summary>
            public uint Count(EmulatorQueue sample)
            {
                return sample.MethodCalls.FreeControl(this.matchedName);
            }
        }
        #endregion private classes
    }
}
