/*
 * Wraps a serial device link behind open, close, send and read calls, and keeps the settings it
 * applies plus the traffic counters it reports. Open applies line format, flow control, baud rate,
 * timeouts, latency, event registration and a purge in that order, and closes again at the first
 * failing step. Sends go through SendBytes, which retries partial writes while sendLock is held.
 * Reads go through ReadData, which first waits in WaitForBytes until the receive queue holds
 * enough bytes and then drains them with ReadBytes under deviceLock. A timer can print the bytes
 * sent and read per interval, and Show prints the settings together with observed receive-buffer
 * fill levels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.ValdaRio
{
    /// <summary>
    /// Subclasses supply the device object. The protected ReadData and ReadWhenReady overloads are
    /// their read path, while sends are public.
    /// </summary>
    public abstract class PriroraConnection : IDisposable
    {
        private const uint FlushBufferLength = 256u;
        private readonly ILogsCommunications commsLogger;
        private PriroraDeviceCommunication.FlowControl deviceFlowControl;
        /// <summary>
        /// Stays null until SetDefaultBaudRate is given a value, and Open and Show then fall back
        /// to 115200.
        /// </summary>
        private uint? baudRate;
        private const uint FallbackBaudRate = 115200u;
        /// <summary>
        /// Null read and write timeouts make Open and Show use 5000ms for each.
        /// </summary>
        private uint? readTimeoutMs;
        private uint? writeTimeoutMs;
        private const uint FallbackReadTimeoutMs = 5000u;
        private const uint FallbackWriteTimeoutMs = 5000u;
        private const int OneSecondMs = 1000;
        private const byte LatencyTimerMs = 2;
        /// <summary>
        /// Passing 0 as a read timeout makes WaitForBytes wait with no deadline. It then stops only
        /// when the bytes arrive, the device closes, a query fails or the application shuts down.
        /// </summary>
        public const int InfiniteTimeOut = 0;
        private readonly PriroraDeviceCommunication device;
        /// <summary>
        /// Running totals are kept for Show. The interval counters below are zeroed by each timer
        /// report and are updated with Interlocked, because the timer callback runs on another
        /// thread.
        /// </summary>
        private long totalBytesSent;
        private long totalBytesReceived;
        private long intervalBytesSent;
        private long intervalBytesReceived;
        /// <summary>
        /// Shared per device identifier through receivedEvents. On Windows the device signals it
        /// once registered, and WaitForBytes blocks on it.
        /// </summary>
        private readonly AutoResetEvent receivedEvent;
        private readonly Timer logBytesTimer;
        private long lastDataAvailableTimestamp;
        /// <summary>
        /// Counts passes through the WaitForBytes loop. It is reset at the start of each wait, so
        /// Show and the slow-check warning reflect the latest wait.
        /// </summary>
        private int waitLoopCounter;
        /// <summary>
        /// Latched flags: CheckRxBytesAvailable sets each one and nothing clears them, so each fill
        /// message is logged at most once per connection.
        /// </summary>
        private bool rxBufferHalfFull;
        private bool rxBufferThreeQuartersFull;
        private bool rxBufferFull;
        private long maxObservedRxBytes;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PriroraConnection", SourceLevels.Warning);
        /// <summary>
        /// Open and Close take deviceLock and then sendLock, in that order. Sends take only
        /// sendLock and reads only deviceLock, so a send and a read can run together, but each has
        /// to wait out an Open or Close in progress.
        /// </summary>
        private readonly object deviceLock = new object();
        private readonly object sendLock = new object();
        /// <summary>
        /// Block written by Flush. Nothing writes into it, so every flush sends the same 256 zero
        /// bytes.
        /// </summary>
        private static readonly byte[] flushBuffer = new byte[256];
        private static readonly PriroraDeviceCommunication.LineControl defaultLineControl = new PriroraDeviceCommunication.LineControl(PriroraDeviceCommunication.StopBits.One, PriroraDeviceCommunication.Parity.None, PriroraDeviceCommunication.WordLength.Eight);
        private static readonly PriroraDeviceCommunication.FlowControl fallbackFlowControl = new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.None, 17, 19);
        /// <summary>
        /// Maps a device identifier to its received event, so connections created for the same
        /// identifier reuse one event; access is guarded by receivedEventsLock.
        /// </summary>
        private static Dictionary<string, AutoResetEvent> receivedEvents = new Dictionary<string, AutoResetEvent>();
        private static readonly object receivedEventsLock = new object();

        public PriroraDeviceCommunication DeviceCommunication => device;

        /// <summary>
        /// Asserts that a device was given, binds the shared received event and creates the
        /// byte-rate timer in a stopped state.
        /// </summary>
        protected PriroraConnection(PriroraDeviceCommunication deviceCommunication)
        {
            PriroraAssert.Assert(deviceCommunication != null, "PriroraConnection was provided with an invalid deviceCommunication");
            // Must be assigned before the event lookup, because GetOrCreateReceivedEvent reads
            // DeviceCommunication.Identifier for its trace messages.
            device = deviceCommunication;
            receivedEvent = GetOrCreateReceivedEvent(deviceCommunication.Identifier);
            // Clears any signal left on a reused event, so the first wait does not return early on
            // stale data.
            receivedEvent.Reset();
            // An infinite due time and period create the timer disabled until
            // SetLogBytesPerInterval starts it.
            logBytesTimer = new Timer(LogBytesPerIntervalCallback, null, System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
            commsLogger?.InitialiseCommsLogger();
        }

        /// <summary>
        /// Timer callback. Interlocked.Exchange reads each interval counter and zeroes it in one
        /// step, so bytes counted at the same moment land in the next report rather than being
        /// lost. Exceptions are swallowed, and the debug name is cleared in every case.
        /// </summary>
        private void LogBytesPerIntervalCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("PriroraConnection.LogBytesPerIntervalCallback");
                var sent = Interlocked.Exchange(ref intervalBytesSent, 0L);
                var received = Interlocked.Exchange(ref intervalBytesReceived, 0L);
                Console.WriteLine($"{DeviceCommunication.Identifier} Sent to device : {sent} Bytes, \tRead from device: {received} Bytes");
            }
            catch (Exception) { }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A positive interval zeroes the counters and fires once at once and then every
        /// intervalSeconds; for example, 5 gives a 5000ms period. Zero or a negative value fires
        /// one final report immediately and then stops the timer.
        /// </summary>
        public void SetLogBytesPerInterval(int intervalSeconds)
        {
            if (intervalSeconds > 0)
            {
                intervalBytesSent = 0L;
                intervalBytesReceived = 0L;
                logBytesTimer.Change(0, intervalSeconds * OneSecondMs);
            }
            else
            {
                logBytesTimer.Change(0, -1);
            }
        }

        /// <summary>
        /// These setters take effect at the next Open. Passing null restores the fallback value.
        /// </summary>
        public void SetDefaultBaudRate(uint? defaultBaudRate)
        {
            baudRate = defaultBaudRate;
        }

        public void SetDefaultReadTimeoutMs(uint? defaultReadTimeoutMs)
        {
            readTimeoutMs = defaultReadTimeoutMs;
        }

        public void SetDefaultWriteTimeoutMs(uint? defaultWriteTimeoutMs)
        {
            writeTimeoutMs = defaultWriteTimeoutMs;
        }

        public void SetDefaultDeviceFlowControl(PriroraDeviceCommunication.FlowControl defaultDeviceFlowControl)
        {
            deviceFlowControl = defaultDeviceFlowControl;
        }

        public bool ConnectionOpen => DeviceCommunication.IsOpen;

        /// <summary>
        /// Looks up or creates the event under receivedEventsLock, so two connections built at the
        /// same time for one identifier cannot both try to Add the same key.
        /// </summary>
        private AutoResetEvent GetOrCreateReceivedEvent(string identifier)
        {
            lock (receivedEventsLock)
            {
                var existing = receivedEvents.TryGetValueOrDefault(identifier, null);
                if (existing != null)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, $"Found existing AutoResetEvent for device {DeviceCommunication.Identifier}.");
                    return existing;
                }

                var created = new AutoResetEvent(false);
                receivedEvents.Add(identifier, created);
                trace.TraceEvent(TraceEventType.Verbose, 0, $"Created new AutoResetEvent for device {DeviceCommunication.Identifier}.");
                return created;
            }
        }

        /// <summary>
        /// Configures the device step by step. A failing step logs an error, calls Close to release
        /// the device and returns false, so later steps never run against a partly configured
        /// device.
        /// </summary>
        public virtual bool Open()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Open: called for device " + DeviceCommunication.Identifier);
            lock (deviceLock)
            {
                // Both locks are held so that no send, and no lock-guarded read step, touches a
                // half-configured device. Close re-enters the same locks on this thread, which
                // Monitor locks allow.
                lock (sendLock)
                {
                    if (!DeviceCommunication.OpenDevice())
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to open device " + DeviceCommunication.Identifier + ".");
                        Close();
                        return false;
                    }

                    if (!DeviceCommunication.SetDataCharacteristics(defaultLineControl))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to set device " + DeviceCommunication.Identifier + " data characteristics.");
                        Close();
                        return false;
                    }

                    // Unset defaults fall back to fallbackFlowControl here and to 115200 baud in
                    // the next step.
                    if (!DeviceCommunication.SetFlowControl(deviceFlowControl ?? fallbackFlowControl))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to set device " + DeviceCommunication.Identifier + " flow control.");
                        Close();
                        return false;
                    }

                    if (!DeviceCommunication.SetBaudRate((uint)(baudRate ?? 115200)))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to set device " + DeviceCommunication.Identifier + " Baud rate.");
                        Close();
                        return false;
                    }

                    if (!DeviceCommunication.SetTimeouts((uint)(readTimeoutMs ?? 5000u), (uint)(writeTimeoutMs ?? 5000u)))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to set device " + DeviceCommunication.Identifier + " timeouts.");
                        Close();
                        return false;
                    }

                    if (!DeviceCommunication.SetLatencyTimer(LatencyTimerMs))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to set device " + DeviceCommunication.Identifier + " latency.");
                        Close();
                        return false;
                    }

                    // Registration lets the Windows path of WaitForBytes wake as soon as data
                    // arrives, instead of sleeping through its full interval.
                    if (!DeviceCommunication.RegisterReceivedEvent(receivedEvent))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to set device " + DeviceCommunication.Identifier + " event notification.");
                        Close();
                        return false;
                    }

                    // Purging comes last, which discards anything queued before configuration
                    // finished, so reads start from an empty receive queue.
                    if (!DeviceCommunication.Purge())
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to purge device " + DeviceCommunication.Identifier + " buffers.");
                        Close();
                        return false;
                    }

                    commsLogger?.DeviceConnectionOpened();
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true when the device was already closed or closed successfully, and false only
        /// when CloseDevice fails.
        /// </summary>
        public bool Close()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Close: called for device " + DeviceCommunication.Identifier);
            lock (deviceLock)
            {
                lock (sendLock)
                {
                    if (ConnectionOpen)
                    {
                        if (!DeviceCommunication.CloseDevice())
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Failed to close device " + DeviceCommunication.Identifier + ".");
                            return false;
                        }
                        commsLogger?.DeviceConnectionClosed();
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Writes the shared 256-byte block through the normal send path. It fails without writing
        /// anything if the device is not open.
        /// </summary>
        public bool Flush()
        {
            lock (sendLock)
            {
                if (!ConnectionOpen)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot flush unopened device " + DeviceCommunication.Identifier + ".");
                    return false;
                }

                return SendBytes(flushBuffer, (uint)flushBuffer.Length);
            }
        }

        /// <summary>
        /// Holding sendLock keeps concurrent messages from interleaving their bytes, because
        /// SendBytes may need several writes per message.
        /// </summary>
        public bool SendMessage(TxMessage txMessage)
        {
            lock (sendLock)
            {
                if (!ConnectionOpen)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot send a message via unopened device " + DeviceCommunication.Identifier + ".");
                    return false;
                }

                return SendBytes(txMessage.Buffer, (uint)txMessage.Length);
            }
        }

        /// <summary>
        /// A timeout of 0 means no deadline, matching InfiniteTimeOut.
        /// </summary>
        protected bool ReadData(uint numBytesToRead, byte[] dataBuffer, int timeOutMilliseconds = 0)
        {
            return ReadData(numBytesToRead, dataBuffer, out var _, timeOutMilliseconds);
        }

        /// <summary>
        /// ReadBytes runs only after WaitForBytes reports that numBytesToRead bytes are queued.
        /// timedOut is true only when the wait hit its deadline, not when the read itself fails.
        /// dataBuffer must hold at least numBytesToRead bytes.
        /// </summary>
        protected bool ReadData(uint numBytesToRead, byte[] dataBuffer, out bool timedOut, int timeOutMilliseconds = 0)
        {
            return WaitForBytes(numBytesToRead, timeOutMilliseconds, out timedOut) && ReadBytes(dataBuffer, numBytesToRead);
        }

        /// <summary>
        /// Sends in up to 11 writes (attempts 0 through 10), each copying the unsent tail of buffer
        /// to the front of chunk. For example, with 300 bytes where the first write takes 256, the
        /// second write copies buffer[256..299] and sends 44. The loop ends once totalSent reaches
        /// numBytes; if bytes are still unsent after the last attempt, it returns false.
        /// </summary>
        private bool SendBytes(byte[] buffer, uint numBytes)
        {
            try
            {
                // Sized for the whole message, so any remaining tail fits at offset 0.
                var chunk = new byte[numBytes];
                uint totalSent = 0u;
                var attempt = 0;
                do
                {
                    var bytesToSend = (numBytes - totalSent);
                    trace.TraceEvent(TraceEventType.Verbose, "SendBytes attempt {0} to send {1} of {2} bytes", attempt, bytesToSend, numBytes);
                    Array.Copy(buffer, totalSent, chunk, 0L, bytesToSend);
                    var timestamp = Stopwatch.GetTimestamp();
                    uint bytesSent;
                    if (!DeviceCommunication.SendBuffer(chunk, bytesToSend, out bytesSent))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"Could not send bytes to device {DeviceCommunication.Identifier} Attempt:{attempt}, number of bytes to send: {bytesToSend}, number of bytes sent {bytesSent}");
                        return false;
                    }
                    totalSent += bytesSent;
                    totalBytesSent += bytesSent;
                    Interlocked.Add(ref intervalBytesSent, bytesSent);
                    attempt++;
                    var elapsedMs = timestamp.MillisecondsSinceTimestamp();
                    if (elapsedMs > 1f)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, $"Device {DeviceCommunication.Identifier} attempt {attempt} took {elapsedMs}ms to send {bytesSent} of {numBytes} bytes.");
                    }
                    commsLogger?.LogTransmittedBytes(buffer, bytesSent);
                }
                while (totalSent < numBytes && attempt <= 10);
                if (totalSent != numBytes)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, $"Could not send the correct number of bytes to device {DeviceCommunication.Identifier}. Expected {numBytes}. Actual {totalSent}.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"SendBytes to device {DeviceCommunication.Identifier} failed with {ex}");
                return false;
            }
        }

        private bool IsWindows()
        {
            return ProcessUtil.SoftwarePlatform.IsWindowsVariant();
        }

        /// <summary>
        /// Picks how long one WaitForBytes pass may block. The cap is 1000ms on Windows, where the
        /// received event can end the wait early, and 2ms elsewhere, where the loop polls with
        /// Thread.Sleep. Zero (no deadline) and negative input both get the full interval, with
        /// negative input also logging a warning. Otherwise the remaining time caps the interval:
        /// with 300ms left, Windows gets 300 and other platforms get 2.
        /// </summary>
        private int GetWaitForBytesThreadSleepInterval(int timeoutMs)
        {
            var interval = IsWindows() ? OneSecondMs : 2;
            if (timeoutMs == 0)
            {
                return interval;
            }
            if (timeoutMs < 0)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, $"GetWaitForBytesThreadSleepInterval provided negative timeout of '{timeoutMs}'ms Defaulting to {interval}ms");
                return interval;
            }
            return Math.Min(interval, timeoutMs);
        }

        /// <summary>
        /// Queries the receive queue length, records the largest length seen and, when the device
        /// reports a buffer size, latches the fill flags. With a 4096-byte buffer, 3100 queued
        /// bytes gives a ratio of about 0.757 and sets both the 50% and 75% flags in one call. The
        /// full flag needs an exact match with the buffer size. Returns false, with zero bytes,
        /// only when the query fails.
        /// </summary>
        private bool CheckRxBytesAvailable(out uint availableBytes)
        {
            if (!DeviceCommunication.GetNumRxBytes(out availableBytes))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WaitForBytes: Failed to determine the initial available bytes.");
                availableBytes = 0u;
                return false;
            }
            maxObservedRxBytes = Math.Max(maxObservedRxBytes, availableBytes);
            var maxRxBytesBufferSize = DeviceCommunication.MaxRxBytesBufferSize;
            if (maxRxBytesBufferSize != null)
            {
                var fillRatio = ((float)availableBytes) / DeviceCommunication.MaxRxBytesBufferSize;
                if (!rxBufferHalfFull && fillRatio > 0.5)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "RxBuffer is filled to 50 percent capacity.");
                    rxBufferHalfFull = true;
                }
                if (!rxBufferThreeQuartersFull && fillRatio > 0.75)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "RxBuffer is filled to 75 percent capacity");
                    rxBufferThreeQuartersFull = true;
                }
                if (!rxBufferFull && availableBytes == DeviceCommunication.MaxRxBytesBufferSize)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "RxBuffer is filled to maximum capacity");
                    rxBufferFull = true;
                }
            }
            return true;
        }

        private bool WaitForBytes(uint numBytes, int timeoutMs)
        {
            return WaitForBytes(numBytes, timeoutMs, out var _);
        }

        /// <summary>
        /// Loops until the receive queue holds numBytes and then returns true without reading
        /// anything. Each pass checks that the device is still open, and stops with timedOut set
        /// once a non-zero timeoutMs has elapsed. Otherwise it blocks for a bounded interval and
        /// queries the count again. It returns false when the device closes, a query fails, an
        /// exception is thrown or the application starts shutting down.
        /// </summary>
        private bool WaitForBytes(uint numBytes, int timeoutMs, out bool timedOut)
        {
            timedOut = false;
            try
            {
                waitLoopCounter = 0;
                var startTimestamp = Stopwatch.GetTimestamp();
                var lastCheckTimestamp = Stopwatch.GetTimestamp();
                if (!CheckRxBytesAvailable(out var updatedCount))
                {
                    return false;
                }
                var previousCount = updatedCount;
                do
                {
                    lock (deviceLock)
                    {
                        if (!ConnectionOpen)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "WaitForBytes: [" + DeviceCommunication?.Identifier + "] Device was closed");
                            return false;
                        }
                    }
                    var elapsedMs = startTimestamp.MillisecondsSinceTimestamp();
                    var sinceLastCheckMs = lastCheckTimestamp.MillisecondsSinceTimestamp();
                    lastCheckTimestamp = Stopwatch.GetTimestamp();
                    // No single wait exceeds 1000ms, so a gap of more than 1250ms between passes
                    // means the thread itself was delayed.
                    if (sinceLastCheckMs > 1250f)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, $"WaitForBytes: [{DeviceCommunication?.Identifier}] Last checked for data {sinceLastCheckMs}ms ago. Waited {waitLoopCounter} times.");
                    }
                    // The deadline is checked before waiting. If enough bytes arrive during the
                    // final wait, the count check at the end of the same pass still returns true.
                    if (timeoutMs != 0 && elapsedMs >= (float)timeoutMs)
                    {
                        timedOut = true;
                        return false;
                    }
                    if (updatedCount < numBytes)
                    {
                        // Passes the time left, so the wait does not run far past the deadline.
                        // With no deadline, 0 selects the full interval.
                        var remainingMs = (timeoutMs == 0) ? 0 : ((int)(timeoutMs - elapsedMs));
                        var millisecondsTimeout = GetWaitForBytesThreadSleepInterval(remainingMs);
                        if (!IsWindows())
                        {
                            Thread.Sleep(millisecondsTimeout);
                        }
                        else
                        {
                            receivedEvent.WaitOne(millisecondsTimeout);
                        }
                        if (!CheckRxBytesAvailable(out updatedCount))
                        {
                            return false;
                        }
                    }
                    waitLoopCounter++;
                    // lastDataAvailableTimestamp moves only when the queued count changes, so Show
                    // reports the time since data last arrived rather than since the last check.
                    if (previousCount != updatedCount)
                    {
                        lastDataAvailableTimestamp = Stopwatch.GetTimestamp();
                        previousCount = updatedCount;
                    }
                    if (updatedCount >= numBytes)
                    {
                        return true;
                    }
                }
                while (!LifetimeManagement.ApplicationIsShuttingDown);
                trace.TraceEvent(TraceEventType.Information, 0, "WaitForBytes: [" + DeviceCommunication?.Identifier + "] Application is shutting down.");
                return false;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"WaitForBytes failed with {ex}");
                return false;
            }
        }

        /// <summary>
        /// Drains numBytes into dataBuffer in up to 11 reads. Each read asks only for the bytes
        /// still missing and appends them at offset totalRead, with a 1ms pause after any partial
        /// read. It returns false if the data is still short after the last attempt, or on a closed
        /// device, a failed read or an exception.
        /// </summary>
        private bool ReadBytes(byte[] dataBuffer, uint numBytes)
        {
            try
            {
                uint bytesRead = 0u;
                uint totalRead = 0u;
                var readBuffer = Array.Empty<byte>();
                var attempt = 0;
                do
                {
                    // The lock covers both the open check and the read, so Close cannot release
                    // the device between them.
                    lock (deviceLock)
                    {
                        if (!DeviceCommunication.IsOpen)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ReadData: Device was closed");
                            return false;
                        }
                        if (!DeviceCommunication.ReadByteArray(out readBuffer, numBytes - totalRead, out bytesRead))
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ReadData: Device " + DeviceCommunication.Identifier + " failed to read bytes.");
                            return false;
                        }
                    }
                    Array.Copy(readBuffer, 0L, dataBuffer, totalRead, bytesRead);
                    commsLogger?.LogReceivedBytes(readBuffer, bytesRead);
                    totalRead += bytesRead;
                    totalBytesReceived += bytesRead;
                    Interlocked.Add(ref intervalBytesReceived, bytesRead);
                    if (totalRead != numBytes)
                    {
                        Thread.Sleep(1);
                    }
                    attempt++;
                }
                while (totalRead < numBytes && attempt <= 10);
                if (totalRead < numBytes)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"ReadData: Timed out trying to read bytes. Read {totalRead} of {numBytes}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"ReadData failed with {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overridable entry point for sends. The base version delegates to SendMessage and its
        /// locking.
        /// </summary>
        public virtual bool Send(TxMessage txMessage)
        {
            return SendMessage(txMessage);
        }

        /// <summary>
        /// Same as ReadData, with the buffer and count arguments in the other order.
        /// </summary>
        protected bool ReadWhenReady(byte[] dataBuffer, uint numBytesToRead, int timeOutMilliseconds)
        {
            return ReadWhenReady(dataBuffer, numBytesToRead, out var _, timeOutMilliseconds);
        }

        protected bool ReadWhenReady(byte[] dataBuffer, uint numBytesToRead, out bool timedOut, int timeOutMilliseconds)
        {
            return ReadData(numBytesToRead, dataBuffer, out timedOut, timeOutMilliseconds);
        }

        /// <summary>
        /// Prints the settings with the same fallbacks Open applies, followed by the traffic and
        /// receive-buffer diagnostics gathered by sends and WaitForBytes.
        /// </summary>
        public virtual void Show(string preamble)
        {
            Console.WriteLine(preamble + "Serial Number: " + DeviceCommunication.Identifier);
            Console.WriteLine($"{preamble}Default Device Flow Control: {deviceFlowControl ?? fallbackFlowControl}");
            Console.WriteLine($"{preamble}Default Baud Rate: {(uint)(baudRate ?? 115200)}");
            Console.WriteLine($"{preamble}Default Read Timeout: {(uint)(readTimeoutMs ?? 5000u)}");
            Console.WriteLine($"{preamble}Default Write Timeout: {(uint)(writeTimeoutMs ?? 5000u)}");
            Console.WriteLine($"{preamble}Connection Open: {ConnectionOpen}");
            Console.WriteLine($"{preamble}Total bytes sent: {totalBytesSent}, total received: {totalBytesReceived}");
            Console.WriteLine($"{preamble}Waiting for data loop counter: {waitLoopCounter}");
            Console.WriteLine($"{preamble}Time since last data available: {lastDataAvailableTimestamp.MillisecondsSinceTimestamp()}ms");
            Console.WriteLine($"{preamble}Observed RxBuffer at 50% capacity: {rxBufferHalfFull}");
            Console.WriteLine($"{preamble}Observed RxBuffer at 75% capacity: {rxBufferThreeQuartersFull}");
            Console.WriteLine($"{preamble}Observed RxBuffer at maximum capacity: {rxBufferFull}");
            Console.WriteLine($"{preamble}Maximum observed RxBuffer size: {maxObservedRxBytes}");
            DeviceCommunication.Show(preamble);
        }

        /// <summary>
        /// Only the timer is disposed here. The received event stays in the static map for later
        /// connections with the same identifier.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                logBytesTimer?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
