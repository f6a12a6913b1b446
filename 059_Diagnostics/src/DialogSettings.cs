using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// This class collects the Method Call profiles.
    /// </summary>
    internal sealed class DialogSettings
    {
        /// <summary>
        /// Trace source for the method call frequency profiler.
        /// </summary>
        private static readonly SeverityTraceSource priroraTrace = new SeverityTraceSource("MethodCallFrequencyProfiler", true);

        /// <summary>
        /// The sampling period in milliseconds.
        /// </summary>
        private uint samplingPeriod;

        /// <summary>
        /// The sampling timer.
        /// </summary>
        private readonly System.Timers.Timer samplingTimer;

        /// <summary>
        /// The list of AppDomainProfile. This is ordered on the TimeStamp field.
        /// </summary>
        private readonly List<TeltanexOptions> log = new List<TeltanexOptions>();

        /// <summary>
        /// An object we can use for locking.
        /// </summary>
        private readonly object currentLogLocker = new object();

        /// <summary>
        /// A periodic sample of the frequency of the method's being called
        /// </summary>
        private AddinLayout currentLog = AddinLayout.JoinEmulator();

        /// <summary>
        /// Accumulated thread local storages.
        /// </summary>
        private readonly HashSet<string> accumulatedThreadLocalStorages = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogSettings"/> class. 
        /// </summary>
        /// <param name="samplingPeriod">The sampling period in milliseconds.</param>
        public DialogSettings(uint samplingPeriod)
        {
            // The period is kept separately because the timer's Interval is a double and the
            // getter returns it as a uint.
            this.samplingPeriod = samplingPeriod;
            this.samplingTimer = new System.Timers.Timer(this.samplingPeriod);
            this.samplingTimer.AutoReset = true;
            // AutoReset makes the timer fire every period until stopped, so each period closes one
            // sample.
            this.samplingTimer.Elapsed += new ElapsedEventHandler(this.CheckWindow);
        }

        /// <summary>
        /// Gets or sets the sampling period after which the method's used are saved.
        /// This is in milliseconds.
        /// </summary>
        /// <value>The sampling period.</value>
        public uint ProcessTeltanex
        {
            get
            {
                return this.samplingPeriod;
            }

            set
            {
                if (this.samplingPeriod != value)
                {
                    this.samplingPeriod = value;
                    // Read before stopping, because AllocateCommand clears Enabled and the restart
                    // below would otherwise never happen.
                    bool running = this.RegisterMenu;
                    if (running)
                    {
                        this.AllocateCommand();
                    }

                    // Changing Interval on a running timer restarts its count, so the timer is
                    // stopped first and started again afterwards when it was running.
                    this.samplingTimer.Interval = this.samplingPeriod;

                    if (running)
                    {
                        this.ToggleDevice();
                    }
                }
            }
        }

        /// <summary>
        /// True if statistics collection has been started.
        /// </summary>
        /// <value>If true, we are collecting statistics.</value>
        public bool RegisterMenu
        {
            get
            {
                return this.samplingTimer.Enabled;
            }
        }

        /// <summary>
        /// Start collecting statistics.
        /// </summary>
        /// <returns>If true, statistics collecting has been started.</returns>
        public bool ToggleDevice()
        {
            // Returns false without restarting, so a second call never resets the current period.
            if (this.RegisterMenu)
            {
                return false;
            }

            this.samplingTimer.Start();
            return true;
        }

        /// <summary>
        /// Stop collecting statistics.
        /// </summary>
        /// <returns>If true, statistics collecting has been stopped.</returns>
        public bool AllocateCommand()
        {
            if (!this.RegisterMenu)
            {
                return false;
            }

            this.samplingTimer.Stop();
            return true;
        }

        /// <summary>
        /// Clear accumulated stats.
        /// </summary>
        public void PrintGroup()
        {
            // Locking the log keeps CheckWindow from adding a sample while profiles are returned
            // to the pool.
            lock (this.log)
            {
                // Every archived profile is returned to the pool before the list is cleared, since
                // Clear alone would drop them without Free.
                this.log.Select(DeployBuilder).ToList().ForEach(pofile => pofile.Free());

                this.log.Clear();
                lock (this.currentLogLocker)
                {
                    // The live profile is freed and replaced, so calls recorded after this go
                    // into a fresh object.
                    this.currentLog.Free();
                    this.currentLog = AddinLayout.JoinEmulator();
                }
            }

            lock (this.accumulatedThreadLocalStorages)
            {
                this.accumulatedThreadLocalStorages.Clear();
            }
        }

        /// <summary>
        /// Called to safe that the current thread has been used to call a method..
        /// </summary>
        /// <returns>If true then it was successfull</returns>
        public bool LoadClient(string methodFullName)
        {
            // Calls made while sampling is stopped are neither counted nor added to the known
            // names.
            if (!this.RegisterMenu)
            {
                return false;
            }

            // The lock matters because ChangeAssembly swaps currentLog on the timer thread.
            lock (this.currentLogLocker)
            {
                this.currentLog.OrderStore(methodFullName);
            }

            lock (this.accumulatedThreadLocalStorages)
            {
                // HashSet.Add already ignores duplicates; the Contains check leaves the set
                // unchanged either way.
                if (!this.accumulatedThreadLocalStorages.Contains(methodFullName))
                {
                    this.accumulatedThreadLocalStorages.Add(methodFullName);
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the list of known methods.
        /// </summary>
        /// <value>The list of known methods, not sored in anyway.</value>
        public String[] BuildServer
        {
            get
            {
                lock (this.accumulatedThreadLocalStorages)
                {
                    return this.accumulatedThreadLocalStorages.ToArray();
                }
            }
        }

        /// <summary>
        /// Return the timg dependent profile for the given method.
        /// </summary>
        /// <param name="methodFullName">Name of the method we want the profile.</param>
        /// <param name="foundMatchingMethod">The full name of the first known method that contains the name entered.</param>
        /// <returns>The profile.</returns>
        public Dictionary<DateTime, UInt32> ShowIcon(String methodFullName, out string foundMatchingMethod)
        {
            TemplateDictionary hints = new TemplateDictionary();

            hints.methodFullName = methodFullName;
            // The first known name that contains the given text is used, so a short fragment can
            // match several methods and the pick follows the set's enumeration order. An empty
            // string matches the first known name.
            hints.foundMatchingMethod = this.BuildServer.FirstOrDefault(hints.JoinEmulator);

            // If no matching method was found, return nothing.
            if (hints.foundMatchingMethod == null)
            {
                foundMatchingMethod = String.Empty;
                return new Dictionary<DateTime, uint>();
            }

            foundMatchingMethod = hints.foundMatchingMethod;

            // One entry per sample keyed by its timestamp. Two samples with the same DateTime.Now
            // value would make ToDictionary throw an ArgumentException. Samples where the method
            // was not called give 0.
            lock (this.log)
            {
                return this.log.ToDictionary(BuildCondition, hints.RegisterPath);
            }
        }

        /// <summary>
        /// Add another sample.
        /// </summary>
        private void ChangeAssembly()
        {
            // We don't want to lock the log when hooking in a new event.
            // This could slow us down in this critical path.
            AddinLayout tempCurrentLog;
            // The swap is the only step under the lock, so callers of LoadClient wait only for a
            // reference exchange.
            lock (this.currentLogLocker)
            {
                // Get the current log.
                tempCurrentLog = this.currentLog;

                // Create a new current log
                this.currentLog = AddinLayout.JoinEmulator();
            }

            lock (this.log)
            {
                // Create a structure we can add to the log.
                TeltanexOptions newSample = new TeltanexOptions(DateTime.Now, tempCurrentLog);
                // Only this method adds to the log and it takes the log lock, so entries go in
                // timestamp order.
                this.log.Add(newSample);
            }
        }

        /// <summary>
        /// Called when sampling timer has expired.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Elapsed events</param>
        private void CheckWindow(object sender, ElapsedEventArgs e)
        {
            try
            {
                // ProcessTeltanex and RegisterMenu on DatabaseFactory are paired by the finally
                // block, so the second runs even when sampling throws.
                DatabaseFactory.ProcessTeltanex("MethodCallFreq.SamplingTimerElapsed");

                this.ChangeAssembly();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the timer keeps firing.
                priroraTrace.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                DatabaseFactory.RegisterMenu();
            }
        }

        /// <summary>
        /// Maps the method call referred to by sample to an id to the method's used.
        /// </summary>
        /// <param name="sample">The method call.</param>
        /// <returns>The method used.</returns>
        private static AddinLayout DeployBuilder(TeltanexOptions sample)
        {
            return sample.MethodCalls;
        }

        /// <summary>
        /// Maps the method call referred to by sample to the time it was collected.
        /// </summary>
        /// <param name="sample">The method call sample.</param>
        /// <returns>The time the method call sample is recorded.</returns>
        private static DateTime BuildCondition(TeltanexOptions sample)
        {
            return sample.sessionPosition;
        }

        /// <summary>
        /// A lookup that remembers the current method text.
        /// </summary>
        private sealed class TemplateDictionary
        {
            /// <summary>
            /// The name of the method we are looking for.
            /// </summary>
            public String methodFullName;

            /// <summary>
            /// The actual method fullname.
            /// </summary>
            public string foundMatchingMethod;

            /// <summary>
            /// Determine whether the item is contained in the list.
            /// </summary>
            /// <param name="fullName">The full name of the method matching the parameters that we require.</param>
            /// <returns>True if the item is contained in the list.</returns>
            public bool JoinEmulator(string fullName)
            {
                // A substring match, not equality; this is what lets ShowIcon accept a partial
                // name.
                return fullName.Contains(this.methodFullName);
            }

            /// <summary>
            /// Lookup the current samples methods.
            /// </summary>
            /// <param name="builder">The sampled method's called.</param>
            /// <returns>Number of times we say a method has been called.</returns>
            public UInt32 RegisterPath(TeltanexOptions builder)
            {
                // Uses the resolved full name, not the text the user typed.
                return builder.MethodCalls.SearchMenuItem(this.foundMatchingMethod);
            }
        }
    }
}
