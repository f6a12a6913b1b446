using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Device
{

    /// <summary>
    /// A class that manages the transmission of parameter states to a Dante device so that
    /// the devices are not overwhelmed with transmissions.
    /// </summary>
    internal sealed class ConditionProvider : IDisposable, IBuffersTxComponentStates
    {
        #region Static

        private static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Device.TxManager");
        private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";

        /// <summary>
        /// One shared queue for all managers, drained by a single background thread, so only one
        /// device transmits at a time.
        /// </summary>
        private static readonly BlockingCollection<ConditionProvider> transmitQueue = new BlockingCollection<ConditionProvider>(new ConcurrentQueue<ConditionProvider>());

        /// <summary>
        /// The consumer thread starts once per process when the type is first used. It is a
        /// background thread, so it never holds the process open.
        /// </summary>
        static ConditionProvider()
        {
            Thread processingThread = new Thread(ProcessQueue) { Name = ThreadName, IsBackground = true };
            ThreadManager.Add(processingThread);
            processingThread.Start();
        }
        /// <summary>
        /// Adds the specified transmit manager to the static queue.
        /// </summary>
        private static void Enqueue(ConditionProvider txManager)
        {
            // Contains and Add are separate steps, so a manager that is concurrently added by two
            // threads can appear twice. Transmit then runs twice, and the second call finds the
            // interval not yet elapsed and requeues.
            if (!transmitQueue.Contains(txManager)) // TxManager.Equals(TxManager) compares reference Equality
                transmitQueue.Add(txManager);
        }
        #endregion static
        private static void ProcessQueue()
        {
            ThreadManager.Add();
            try
            {
                // The outer loop re-enters the enumeration if it ever completes. An exception from
                // any Transmit is traced and the thread moves on to the next manager.
                while (true)
                {
                    foreach (ConditionProvider txManager in transmitQueue.GetConsumingEnumerable())
                    {
                        try
                        {
                            txManager.Transmit();
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                                    "TxManager.Transmit encountered unhandled exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0,
                                        "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }
        private readonly AddinLayout device;
        private readonly HashSet<object> bufferRequestors = new HashSet<object>();
        private readonly object bufferLock = new object();
        private long nextTransmitTimestamp;
        private bool disposed;

        public ConditionProvider(AddinLayout device)
        {
            this.device = device; 
            this.device.windowHeader += OnStatesPending;
        }
        private void OnStatesPending(object sender, EventArgs e)
        {
            ConditionProvider.Enqueue(this);
        }
        /// <summary>
        /// Gets a value indicating whether this TxManager's interval has elapsed.
        /// </summary>
        public bool SaveStore { get { return Stopwatch.GetTimestamp() >= nextTransmitTimestamp; } }
        /// <summary>
        /// Converts a number of milliseconds to stopwatch ticks.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to convert.</param>
        private long MillisecondsToStopwatchTicks(uint milliseconds)
        {
            // Zero means no wait, and the next transmit is allowed immediately.
            if (milliseconds == 0)
                return 0;
            // For example, 250 ms with a frequency of 10,000,000 ticks per second gives 2,500,000
            // ticks. Flooring can shorten the wait by under one tick.
            return (long)Math.Floor((milliseconds / (double)1000) * Stopwatch.Frequency);
        }
        private void UpdateInterval(uint milliseconds)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", milliseconds);
            long waitStopwatchCount = this.MillisecondsToStopwatchTicks(milliseconds);
            nextTransmitTimestamp = (Stopwatch.GetTimestamp() + waitStopwatchCount);
        }
        private void Transmit()
        {
            if (disposed)
                return;
            // While the manager is held or still waiting, it goes back to the end of the queue.
            // The thread keeps cycling through it until it can send.
            if (((IBuffersTxComponentStates)this).IsBuffering || !SaveStore)
            {
                Enqueue(this);
                return;
            }
            // Takes at most 64 states per batch from the device.
            Arguments arguments = device.NavigatePackage(64);
            if (!arguments.ParameterStates.Any())
            {
                // When nothing is pending, the manager is not requeued. It is queued again only
                // when the device raises windowHeader.
                return;
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", arguments.ParameterStates.Length);
            OnTransmitRequested(new PackageInvoker(arguments));
            // The wait is the sum of per-parameter cost times state count. For example, 3 states
            // at 20 ms plus 2 at 5 ms gives 70 ms.
            uint totalDelinTimeInMs = 0;
            foreach (ParameterStateCollection stateCollection in arguments.ParameterStates)
            {
                ParameterId parameterId = stateCollection.ParameterId;
                uint delayTimeInMs = parameterId.CalculateWorkCostInMs() * (uint)stateCollection.States.Count();
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", stateCollection.States.Count(), parameterId, delayTimeInMs);
                totalDelinTimeInMs += delayTimeInMs;
            }
            // The interval is set after the batch has been handed to the event handlers, so the
            // wait is measured from the end of dispatch.
            UpdateInterval(totalDelinTimeInMs);
            // If the device still has states, the manager is requeued now. It will not send until
            // the new interval has elapsed.
            if (this.device.OpenDatabase())
            {
                Enqueue(this); //try it again right away as we have plenty of time.
            }
        }
        public event EventHandler<PackageInvoker> linePosition;
        private void OnTransmitRequested(PackageInvoker arguments)
        {
            EventHandler<PackageInvoker> evt = this.linePosition;
            if (evt != null)
                evt(this, arguments);
        }
        /// <summary>
        /// Finalization may not be actually needed here (we have all managed objects), because our parent device class will Dispose us.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Disposes of this transmit manager and stops listening to the device.
        /// </summary>
        /// <param name="disposing">Indicates whether this has been called explicitly (rather than by the finalizer thread).</param>
        private void Dispose(bool disposing)
        {
            try
            {
                if (!disposed && disposing)
                    linePosition = null;
                // The handler is detached on every call, even a repeated one. Events still queued
                // are ignored once disposed is set.
                this.device.windowHeader -= OnStatesPending;
            }
            finally
            {
                disposed = true;
            }
        }

        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (bufferLock)
                    return this.bufferRequestors.Count > 0;
            }
        }

        /// <summary>
        /// Returns false when this requestor is already holding, so calls are not counted. A single
        /// Stop releases it.
        /// </summary>
        bool IBuffersTxComponentStates.StartBuffering(object requestor)
        {
            lock (bufferLock)
                return bufferRequestors.Add(requestor);
        }

        /// <summary>
        /// Sending resumes only when the last requestor has stopped.
        /// </summary>
        bool IBuffersTxComponentStates.StopBuffering(object requestor)
        {
            lock (bufferLock)
            {
                if (!bufferRequestors.Remove(requestor))
                    return false;
            }
            return true;
        }
    }
}
