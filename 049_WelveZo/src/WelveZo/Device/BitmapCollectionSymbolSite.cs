/*
 * Sends batched component states from a PartitionConverterSymbolSite through an
 * ITxManagerDelegate, with one background thread serving every instance. Each instance subscribes
 * to the batcher's valuesPosition event and enqueues itself when it fires; the thread dequeues it
 * and calls Process. Process requeues the instance while the delegate isn't ready, buffering is
 * on, or the pacing delay hasn't passed. Otherwise it transmits a copied batch and sets the next
 * allowed send time from the states' expected work cost. Afterwards it requeues itself while
 * batcher.DisconnectContext returns true, and otherwise starts a one-shot timer that asks the
 * delegate to validate after a static delay shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device;

internal sealed class BitmapCollectionSymbolSite : IDisposable, IBuffersTxComponentStates
{
    private static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Device.TxManager");
    private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";
    /// <summary>
    /// Work queue drained by the single background thread; Enqueue skips an instance already
    /// waiting in it.
    /// </summary>
    private static readonly BlockingCollection<BitmapCollectionSymbolSite> queue;

    private readonly PartitionConverterSymbolSite batcher;
    private readonly ITxManagerDelegate txDelegate;

    /// <summary>
    /// Stopwatch timestamp before which Process won't transmit; it starts at zero, so the first
    /// send isn't held back.
    /// </summary>
    private long nextSendTimestamp;
    private bool disposed;
    /// <summary>
    /// Static, so the one delay set through RemoveProcess applies to every instance's validation
    /// timer.
    /// </summary>
    private static uint validationDelayMs = 2000; // Default 2 seconds
    private Timer validationTimer;

    /// <summary>
    /// Runs once, creating the queue and the one thread that serves all instances; as a background
    /// thread it doesn't keep the process alive.
    /// </summary>
    static BitmapCollectionSymbolSite()
    {
        queue = new BlockingCollection<BitmapCollectionSymbolSite>(new ConcurrentQueue<BitmapCollectionSymbolSite>());

        var _thread = new Thread(ProcessQueue)
        {
            Name = ThreadName, IsBackground = true
        };

        ThreadManager.Add(_thread);
        _thread.Start();
    }

    /// <summary>
    /// Owners currently holding buffering on; being a HashSet, an owner registered twice counts
    /// once.
    /// </summary>
    private readonly HashSet<object> bufferingOwners = new HashSet<object>();
    private readonly object bufferingLock = new object();

    private bool autoValidate = true;
    private readonly object timerLock = new object();

    /// <summary>
    /// From here until Dispose unsubscribes, each batcher change enqueues this instance.
    /// </summary>
    public BitmapCollectionSymbolSite(PartitionConverterSymbolSite batcher, ITxManagerDelegate txDelegate)
    {
        PriroraAssert.Assert(batcher != null);
        PriroraAssert.Assert(txDelegate != null);

        this.txDelegate = txDelegate;

        this.batcher = batcher;
        this.batcher.valuesPosition += OnBatcherChanged;
    }

    /// <summary>
    /// The Contains check keeps repeated batcher changes before processing from adding duplicate
    /// entries.
    /// </summary>
    private static void Enqueue(BitmapCollectionSymbolSite manager)
    {
        PriroraAssert.Assert(manager != null);

        if (!queue.Contains(manager))
        {
            queue.Add(manager);
        }
    }

    /// <summary>
    /// Body of the background thread: GetConsumingEnumerable blocks while the queue is empty.
    /// </summary>
    private static void ProcessQueue()
    {
        ThreadManager.Add((string)null);

        try
        {
            // The outer loop only restarts enumeration; an exception from one instance is logged
            // and the thread carries on with the next instance.
            while (true)
            {
                // This loop uses a blocking enumerator
                // to sit and wait until there are TxManagers
                // to process
                foreach (var _m in queue.GetConsumingEnumerable())
                {
                    PriroraAssert.Assert(_m != null);
                    try
                    {
                        _m.Process();
                    }
                    catch (Exception _ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "TxManager.Process failed: {0}", _ex);
                    }
                }
            }
        }
        catch (Exception _e)
        {
            // Reached only if the enumeration itself throws; the thread then ends and no instance
            // is processed afterwards.
            traceSource.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", _e);
        }
    }

    /// <summary>
    /// A new change cancels any pending validation before the instance is queued for sending.
    /// </summary>
    private void OnBatcherChanged(object sender, EventArgs e)
    {
        StopValidationTimer();
        Enqueue(this);
    }

    // Check if we've waited long enough between requests
    public bool BatchBuildComponent => Stopwatch.GetTimestamp() >= nextSendTimestamp;

    /// <summary>
    /// Converts to Stopwatch ticks, rounding down; e.g. 160 ms with Stopwatch.Frequency 10,000,000
    /// gives 0.16 × 10,000,000 = 1,600,000 ticks.
    /// </summary>
    private long MillisecondsToTicks(uint milliseconds)
    {
        if (milliseconds == 0)
        {
            return 0;
        }

        return (long)Math.Floor(milliseconds / 1000d * Stopwatch.Frequency);
    }

    /// <summary>
    /// The window is measured from now, so a zero delay lets the next send go at once.
    /// </summary>
    private void UpdateInterval(uint milliseconds)
    {
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", milliseconds);

        var _delay = MillisecondsToTicks(milliseconds);

        // Update the time to wait between requests
        nextSendTimestamp = Stopwatch.GetTimestamp() + _delay;
    }

    private void Process()
    {
        if (disposed)
        {
            return;
        }

        // When sending isn't allowed yet, the instance goes back to the end of the queue and is
        // checked again when the thread reaches it.
        if (!txDelegate.ReadyToTransmit() || ((IBuffersTxComponentStates)this).IsBuffering || !BatchBuildComponent)
        {
            StopValidationTimer();
            Enqueue(this);
            return;
        }

        var _args = batcher.CopyConfig(64);
        // Nothing to send: return without requeueing or starting the validation timer.
        if (_args.ParameterStates.Length == 0)
        {
            return;
        }

        traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", _args.ParameterStates.Length);

        var _success = txDelegate.TransmitArguments(_args);
        // A failed transmit leaves nextSendTimestamp unchanged, so the next Process may send
        // straight away.
        if (!_success)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
        }
        else
        {
            // Each parameter's per-state cost times its state count, summed; e.g. 2 states at 50
            // ms plus 3 at 20 ms gives 100 + 60 = 160 ms before the next send.
            uint _totalExpectedResponsesTimeout = 0;
            foreach (var _cs in _args.ParameterStates)
            {
                var _id = _cs.ParameterId;
                var _expectedResponseTimeout = _id.CalculateWorkCostInMs() * (uint)_cs.States.Count();
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", _cs.States.Count(), _id, _expectedResponseTimeout);
                _totalExpectedResponsesTimeout += _expectedResponseTimeout;
            }

            UpdateInterval(_totalExpectedResponsesTimeout);
        }

        // If there were more queued elements, process the
        // queue again immediately to prevent waiting
        if (batcher.DisconnectContext())
        {
            Enqueue(this);
            return;
        }

        // Validation is armed only after a pass that leaves DisconnectContext false; any later
        // batcher change or buffering start cancels it.
        StartValidationTimer();
    }

    /// <summary>
    /// Disposes the current timer but keeps the reference; Timer.Dispose may be called more than
    /// once, so repeated stops are harmless.
    /// </summary>
    private void StopValidationTimer()
    {
        lock (timerLock)
        {
            validationTimer?.Dispose();
        }
    }

    private void StartValidationTimer()
    {
        if (!autoValidate)
        {
            return;
        }

        lock (timerLock)
        {
            // Monitor locks are reentrant, so this nested lock on timerLock doesn't deadlock; the
            // old timer is disposed before being replaced.
            StopValidationTimer();

            var _timeout = validationDelayMs;
            // A period of Timeout.Infinite makes the timer fire once, on a thread-pool thread
            // rather than the queue thread.
            validationTimer = new Timer(ValidationTimerCallback, null, _timeout, Timeout.Infinite);
        }
    }

    private void ValidationTimerCallback(object state)
    {
        try
        {
            ThreadManager.AddAndSetDebugName("TxManager.ValidationTimerCallback");
            traceSource.TraceEvent(TraceEventType.Information, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", validationDelayMs);

            // Buffering may have begun after the timer was armed, so it is checked again when the
            // timer fires.
            if (!((IBuffersTxComponentStates)this).IsBuffering)
            {
                txDelegate.TryValidate();
            }
        }
        catch (Exception _e)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, $"ValidationTimerCallback failed with {_e}");
        }
        finally
        {
            ThreadManager.ClearDebugName();
        }
    }

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// A second call skips unsubscribing but still sets disposed and stops the timer; a queued
    /// instance is then dequeued and ignored by Process.
    /// </summary>
    private void Dispose(bool disposing)
    {
        try
        {
            if (!disposed && disposing)
            {
                batcher.valuesPosition -= OnBatcherChanged;
            }
        }
        finally
        {
            // Set even if unsubscribing throws, so Process stops either way. A pending validation
            // timer is disposed as well.
            disposed = true;
            StopValidationTimer();
        }
    }

    #endregion

    #region ITxManager

    /// <summary>
    /// Changes the static delay for all instances; timers already armed keep their old due time.
    /// </summary>
    internal static void RemoveProcess(uint milliseconds)
    {
        validationDelayMs = milliseconds;
    }

    internal static uint DisableActivator()
    {
        return validationDelayMs;
    }

    /// <summary>
    /// True while any owner is registered; Process and the timer callback read it on different
    /// threads, hence the lock.
    /// </summary>
    bool IBuffersTxComponentStates.IsBuffering
    {
        get
        {
            lock (bufferingLock)
            {
                return bufferingOwners.Count > 0;
            }
        }
    }

    /// <summary>
    /// Stopping the timer keeps a validation from firing while buffering; returns false when the
    /// owner was already registered.
    /// </summary>
    bool IBuffersTxComponentStates.StartBuffering(object owner)
    {
        lock (bufferingLock)
        {
            StopValidationTimer();
            return bufferingOwners.Add(owner);
        }
    }

    /// <summary>
    /// Returns false for an unregistered owner; removing the last owner doesn't enqueue the
    /// instance, so sending resumes when Process next runs from the queue.
    /// </summary>
    bool IBuffersTxComponentStates.StopBuffering(object owner)
    {
        lock (bufferingLock)
        {
            if (!bufferingOwners.Remove(owner))
            {
                return false;
            }
        }

        return true;
    }

    void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled)
    {
        autoValidate = enabled;
    }

    #endregion
}
