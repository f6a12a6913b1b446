/*
 * Samples per-name method records over time. While the auto-resetting timer runs, RemoveView
 * passes each name to the current NetworkLayout and remembers the name. On each tick,
 * PublishActivator swaps in a fresh NetworkLayout and stores the old one with the tick's
 * DateTime.Now. NavigateForm turns the stored samples into per-timestamp totals for one name, and
 * ViewFunction frees and clears everything. The handlerHandle lock guards the sample list and
 * current layout, the name set is locked on itself, and no method holds both locks at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Timers;
using System.Collections.Concurrent;

namespace PRIRORA.Diagnostics
{
    internal sealed class RegistryFactory
    {
        #region Ctor
        public RegistryFactory(uint nameInstance)
        {
            this.nameInstance = nameInstance;
            // Interval is in milliseconds; AutoReset true keeps sampling every interval until
            // SelectForm stops it, and Elapsed is raised on pool threads, hence the locking.
            pathEnabled = new Timer(this.nameInstance) { AutoReset = true };
            pathEnabled.Elapsed += this.BuildAspect;
        }
        #endregion

        #region Properties
        public uint FormatFile
        {
            get { return nameInstance; }

            set
            {
                if (nameInstance == value)
                {
                    return;
                }

                nameInstance = value;
                // A running timer is stopped, given the new interval and restarted, so the new
                // period counts from the change; a stopped timer only gets the interval and stays
                // stopped.
                var g = ExitMethod;
                if (g)
                {
                    SelectForm();
                }

                pathEnabled.Interval = nameInstance;

                if (g)
                {
                    SortForm();
                }
            }
        }

        public bool ExitMethod
        {
            get { return pathEnabled.Enabled; }
        }
        #endregion Public Properties

        #region Public Methods


        /// <summary>
        /// Returns false when already running, so the result tells whether this call changed the
        /// state; SelectForm mirrors this for stopping.
        /// </summary>
        public bool SortForm()
        {
            if (ExitMethod)
            {
                return false;
            }

            pathEnabled.Start();

            return true;
        }

        public bool SelectForm()
        {
            if (!ExitMethod)
            {
                return false;
            }

            pathEnabled.Stop();
            return true;
        }

        public void ViewFunction()
        {
            lock (handlerHandle)
            {
                // Each stored layout is freed before the list is cleared and the current one is
                // reset, all under one lock, so a tick cannot add a sample midway.
                foreach (var methodCalls in childOutput.Select(entry => entry.MethodCalls))
                {
                    methodCalls.Free();
                }
                childOutput.Clear();
                queryMap.Reset();
            }

            lock (wrapperInstance)
            {
                wrapperInstance.Clear();
            }
        }

        public void RemoveView(string nameInstance)
        {
            Utils.NetworkInvoker.ExitContext(nameInstance != null);
            // Calls made while sampling is stopped are dropped entirely, including the name, so
            // they never appear in BatchBuildNetwork.
            if (!ExitMethod)
            {
                return;
            }
            lock (handlerHandle)
            {
                queryMap.ClearComponent(nameInstance);
            }

            lock (wrapperInstance)
            {
                if (!wrapperInstance.Contains(nameInstance))
                {
                    wrapperInstance.Add(nameInstance);
                }
            }
        }

        public string[] BatchBuildNetwork
        {
            get
            {
                lock (wrapperInstance)
                {
                    return wrapperInstance.ToArray();
                }
            }
        }
        #endregion Public Methods

        #region Public Methods

        public Dictionary<DateTime, uint> NavigateForm(string nameInstance, out string handlerHandle)
        {
            Utils.NetworkInvoker.ExitContext(nameInstance != null);

            // Matches by substring, and HashSet order is not defined: with "Foo.Bar" and "Foo.Baz"
            // registered, the query "Foo" may pick either.
            var method = BatchBuildNetwork.FirstOrDefault(name => name.Contains(nameInstance));

            // With no match the out name is empty and an empty dictionary is returned, never null.
            if (method == null)
            {
                handlerHandle = string.Empty;
                return new Dictionary<DateTime, uint>();
            }
            else
            {
                handlerHandle = method;
                Dictionary<DateTime, uint> result;

                lock (this.handlerHandle)
                {
                    // Samples that share a timestamp, which DateTime.Now resolution can allow, are
                    // merged, with their counts added together.
                    result = childOutput.GroupBy(entry => entry.Timestamp).ToDictionary(group => group.Key, group => group.Aggregate(0u, (total, entry) => total + entry.MethodCalls.CloseDirectory(method)));
                }
                return result;
            }
        }
        #endregion Public Methods

        #region Private Methods (1)
        void PublishActivator()
        {
            lock (handlerHandle)
            {
                // Moving the current layout into the sample and replacing it within one lock means
                // each name recorded by RemoveView lands in exactly one sample.
                var methodCalls = queryMap;
                queryMap = NetworkLayout.SaveStore();

                var methodCallInfo = new ConnectionOptions(DateTime.Now, methodCalls);
                childOutput.Add(methodCallInfo);
            }
        }

        /// <summary>
        /// When the timer goes off - take a sample of the method call results.
        /// </summary>
        void BuildAspect(object nameInstance, ElapsedEventArgs handlerHandle)
        {
            try
            {
                // The TextFileContext pair brackets each sample, with ViewAction in finally so it
                // runs even when sampling throws; errors go to the MethodCallFrequencyProfiler
                // trace source.
                Utils.TextFileContext.CloseDirectory("MethodCallFreq.SamplingTimerElapsed");
                PublishActivator();
            }
            catch (Exception e)
            {
                node.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", e);
            }
            finally
            {
                Utils.TextFileContext.ViewAction();
            }
        }

        #endregion Private Methods

        #region Inner classes

        private sealed class ConnectionOptions
        {
            #region Ctor
            public ConnectionOptions(DateTime nameInstance, NetworkLayout handlerHandle)
            {
                this.nameInstance = nameInstance;
                this.handlerHandle = handlerHandle;
            }
            #endregion Ctor

            #region Properties
            public DateTime Timestamp
            {
                get { return nameInstance; }
            }

            public NetworkLayout MethodCalls
            {
                get { return handlerHandle; }
            }
            #endregion

            private readonly DateTime nameInstance;
            private readonly NetworkLayout handlerHandle;
        }

        #endregion Inner classes

        #region Fields (2)

        private static readonly PRIRORA.Severity.SeverityTraceSource node = new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler");
        private uint nameInstance;
        private readonly Timer pathEnabled;
        private readonly object handlerHandle = new object();
        private readonly List<ConnectionOptions> childOutput = new List<ConnectionOptions>();
        private NetworkLayout queryMap = NetworkLayout.SaveStore();
        private readonly HashSet<string> wrapperInstance = new HashSet<string>();

        #endregion Fields
    }
}
