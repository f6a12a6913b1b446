/*
 * Collects named entries into time-sliced buckets. While the timer runs, JoinNode adds a name to
 * the current TemplateCollection and to a set of all names seen. On each tick, TakeSnapshot swaps
 * in a fresh collection and stores the old one with its timestamp in tracks. AllocateFile later
 * finds a name by substring and maps each snapshot time to the value its stored collection gives
 * for that name. Three locks guard the shared state: tracks, syncRoot for currentInfo, and
 * buildInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Threading;

namespace PRIRORA.Diagnostics
{
    sealed class RegistryProvider
    {
        #region Fields

            private readonly List<ConditionConverter> tracks = new List<ConditionConverter>();
            private readonly object syncRoot = new object();
            /// <summary>
            /// System.Timers.Timer raises Elapsed on a thread-pool thread, so TakeSnapshot runs
            /// alongside JoinNode and the readers; that is why every shared field is accessed under
            /// a lock.
            /// </summary>
            private readonly System.Timers.Timer timer;  
            private uint _resolution;

            private TemplateCollection currentInfo = TemplateCollection.PublishAssembly();
        /// <summary>
        /// Every name recorded since the last DeployAddin; AllocateFile searches it.
        /// </summary>
        private readonly HashSet<string> buildInfo = new HashSet<string>();

        #endregion
        #region Methods

            /// <summary>
            /// The resolution is the snapshot period in milliseconds. The timer is created stopped,
            /// so nothing is recorded until ViewOptions starts it.
            /// </summary>
            public RegistryProvider(uint resolution)
            {
            _resolution = resolution;
            timer = new System.Timers.Timer(_resolution);
                timer.AutoReset = true;
                timer.Elapsed += TimerElapsed;
            }

        #endregion
        #region Properties

        /// <summary>
        /// Changing the period stops a running timer, sets the new interval and starts it again;
        /// setting the same value does nothing.
        /// </summary>
        public uint DisconnectPlugin
        {
            get
            {
                return _resolution;
            }
            set
            {
                if (_resolution == value)
                    return;

                _resolution = value;

                bool enabled = RebuildStream;
                if (enabled)
                    UncheckActivity();

                timer.Interval = _resolution;

                if (enabled)
                    ViewOptions();
            }
        }
        
        public bool RebuildStream
        {
            get
            {
                return timer.Enabled;
            }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Starts snapshotting and returns false if it was already running.
        /// </summary>
        public bool ViewOptions()
        {
            if (RebuildStream)
                return false;

            timer.Start();
            return true;
        }

        /// <summary>
        /// Stops snapshotting and returns false if it was already stopped. The current bucket is
        /// kept, so its names go into the first snapshot after a restart.
        /// </summary>
        public bool UncheckActivity()
        {
            if (!RebuildStream)
                return false;

            timer.Stop();
            return true;
        }

        /// <summary>
        /// Frees every stored snapshot and the current bucket, replaces the bucket with an empty
        /// one and forgets all seen names. syncRoot is taken inside the tracks lock here, and
        /// TakeSnapshot never holds both locks at once, so the nesting cannot deadlock with it.
        /// </summary>
        public void DeployAddin()
        {
            lock (tracks)
            {
                foreach (var trace in tracks.Select(t => t.MethodCalls))
                    trace.Free();

                tracks.Clear();

                lock (syncRoot)
                {
                    currentInfo.Free();
                    currentInfo = TemplateCollection.PublishAssembly();
                }
            }

            lock (buildInfo)
            {
                buildInfo.Clear();
            }
        }

        /// <summary>
        /// Records the name only while the timer runs and reports whether it did; the set keeps a
        /// single copy of each name.
        /// </summary>
        public bool JoinNode(string procName)
        {
            if (!RebuildStream)
                return false;

            lock (syncRoot)
            {
                currentInfo.ReplaceControl(procName);
            }

            lock (buildInfo)
            {
                if (!buildInfo.Contains(procName))
                    buildInfo.Add(procName);
            }

            return true;
        }

        /// <summary>
        /// Copies the names under the lock so callers can enumerate them without holding it; the
        /// order follows the HashSet and is not defined.
        /// </summary>
        public string[] CleanProject
        {
            get
            {
                string[] ret;
                lock (buildInfo)
                {
                    ret = buildInfo.ToArray();

                }
                return ret;
            }
        }

        /// <summary>
        /// Takes the first seen name that contains procName, so "work" matches "worker". With no
        /// match, realName is empty and an empty map is returned. Otherwise each stored snapshot
        /// maps its timestamp to its collection's AllocateEmulator result for the full name. The
        /// current bucket, which has no snapshot yet, is not included.
        /// </summary>
        public Dictionary<DateTime, uint> AllocateFile(string procName, out string realName)
        {
            string name = CleanProject.FirstOrDefault(n => n.Contains(procName));

            if (name == null)
            {
                realName = string.Empty;
                return new Dictionary<DateTime, uint>();
            }

            realName = name;
            lock (tracks)
            {
                return tracks.ToDictionary(kvp => kvp.categorySet, kvp => kvp.MethodCalls.AllocateEmulator(name));
            }
        }

        #endregion

        /// <summary>
        /// The swap happens under syncRoot, so a concurrent JoinNode lands either in the bucket
        /// being closed or in the new one. The list add then takes the tracks lock separately.
        /// </summary>
        void TakeSnapshot()
        {
            TemplateCollection cTracks;

            lock (syncRoot)
            {
                cTracks = currentInfo;
                currentInfo = TemplateCollection.PublishAssembly();
            }
            
            var ths = new ConditionConverter(DateTime.Now, cTracks);
            lock (tracks)
            {
                tracks.Add(ths);
            }
        }

        void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            TakeSnapshot();
        }

        private static TemplateCollection MethodCalls(ConditionConverter info)
        {
            return info.MethodCalls;
        }

        private static DateTime When(ConditionConverter ti)
        {
            return ti.categorySet;
        }
    }
}
