/*
 * Wraps one FTDI device handle, opened by serial number, as a byte-level serial connection for
 * subclasses to build on. Open applies the set or default line settings in a fixed order,
 * registers receivedDataEvent for incoming-character notification and purges both buffers; a
 * failed step closes the handle again. Sends go through SendBytes while lockObject is held. Reads
 * first block in WaitForBytes on the event, then drain the receive queue in ReadData. lockObject
 * guards opening, closing, sending and each read call, but event waits run outside it, so Close
 * can run while a reader waits and the reader notices within a second.
 */
using System;
using System.Diagnostics;
using System.Threading;
using static PRIRORA.FtdiComms.FtdiDriver;

namespace PRIRORA.FtdiComms {
    using PRIRORA.Severity;
    using PRIRORA.SerialFramework;

    /// <summary>
    /// The constructor is protected, so only subclasses create instances; one instance holds at
    /// most one open handle at a time.
    /// </summary>
    public class FtdiConnection : IDisposable {
        #region Constants and Attributes

        /// <summary>
        /// Used by Open while baudRate is still null, which it stays until SetDefaultBaudRate is
        /// called.
        /// </summary>
        private const FT_BAUD_RATE defaultBaudRate = FT_BAUD_RATE.FT_BAUD_9600;
        /// <summary>
        /// Both values are in milliseconds and are handed to SetTimeouts during Open.
        /// </summary>
        private const uint readTimeoutMs = 5000;
        private const uint writeTimeoutMs = 5000;
        /// <summary>
        /// Zero as a timeOutSeconds value means WaitForBytes never gives up on its own; it returns
        /// only when the bytes arrive or the connection closes.
        /// </summary>
        public const int InfiniteTimeOut = 0;
        /// <summary>
        /// Handed to SetLatencyTimer during Open.
        /// </summary>
        private const byte latencyTimerMs = 2;

        #endregion

        #region MemberData

        /// <summary>
        /// Set by the constructor and cleared to an empty string by Close, so Serial and later
        /// trace messages show it empty after closing.
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// Both stay null until their setters run; Open and Show then substitute the static
        /// defaults through the null-coalescing operator.
        /// </summary>
        private DeviceFlowControl deviceFlowControl;
        private FT_BAUD_RATE? baudRate;

        #endregion

        #region Trace Sources

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FtdiConnection", SourceLevels.Information);

        #endregion

        #region Locking

        /// <summary>
        /// Monitor locks are re-entrant for the same thread, which lets Open call Close while it
        /// already holds this lock.
        /// </summary>
        private readonly object lockObject = new object();

        #endregion

        #region Connection

        /// <summary>
        /// Zero means closed. ConnectionOpen tests exactly this, and Close always resets it to
        /// zero, whether or not the driver close succeeded.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;

        #endregion

        #region Events

        /// <summary>
        /// Open registers this event for the receive-character notification, and WaitForBytes
        /// blocks on it. Because it auto-resets, each signal releases a single waiter, so any other
        /// code waiting through ReceivedDataEvent competes with WaitForBytes for the same signal.
        /// </summary>
        private readonly AutoResetEvent receivedDataEvent = new AutoResetEvent(false);

        #endregion

        #region Public Properties

        public AutoResetEvent ReceivedDataEvent {
            get { return receivedDataEvent; }
        }

        public string Serial {
            get { return serialNumber; }
        }

        #endregion

        protected FtdiConnection(string serial) {
            serialNumber = serial;
        }

        #region Configure

        /// <summary>
        /// Applied on every Open: 8 data bits, 1 stop bit, no parity. Unlike flow control and baud
        /// rate, no setter overrides it.
        /// </summary>
        private static readonly DeviceDataCharacteristics defaultDeviceDataCharacteristics = new DeviceDataCharacteristics {
            WordLength = FT_DATA_BITS.FT_BITS_8,
            StopBits = FT_STOP_BITS.FT_STOP_BITS_1,
            Parity = FT_PARITY.FT_PARITY_NONE
        };

        private static readonly DeviceFlowControl defaultDeviceFlowControl = new DeviceFlowControl {
            FlowControl = FT_FLOW_CONTROL.FT_FLOW_NONE,
            Xon = 0x11, // default values
            Xoff = 0x13 // from application note on Xon/Xoff flow control
        };

        /// <summary>
        /// Only stores the value; an already open handle keeps its rate until the next Open applies
        /// it.
        /// </summary>
        public void SetDefaultBaudRate(FT_BAUD_RATE defaultBaudRate) {
            baudRate = defaultBaudRate;
        }

        /// <summary>
        /// Only stores the value; it takes effect at the next Open.
        /// </summary>
        public void SetDefaultDeviceFlowControl(DeviceFlowControl defaultDeviceFlowControl) {
            deviceFlowControl = defaultDeviceFlowControl;
        }

        #endregion

        #region driver version

        /// <summary>
        /// Static and independent of any handle, so it can be called before a connection exists.
        /// The version prints as eight lowercase hex digits; for example, a raw value of 0x1A
        /// prints as 0x0000001a.
        /// </summary>
        public static void TraceLibraryVersion() {
            uint driverVersion = 0;
            var ftStatus = FtdiDriver.GetLibraryVersion(ref driverVersion);
            if (ftStatus == FT_STATUS.FT_OK) {
                traceSource.TraceInformation($@"Using FTD2XX.dll version 0x{driverVersion:x8}.");
            }
            else {
                traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to get library version with {ftStatus}.");
            }
        }

        #endregion

        #region Open/Close

        public bool ConnectionOpen => handle != IntPtr.Zero;

        /// <summary>
        ///     Open the connection and configure parameters.
        /// </summary>
        public virtual bool Open() {
            // The whole sequence runs under lockObject, so no send or read can touch a
            // half-configured handle. Each step is checked in turn. A failure traces the step and
            // its status, then calls Close, which re-enters the lock on this thread and zeroes the
            // handle, so a failed Open returns false with ConnectionOpen false.
            lock (lockObject) {
                //// Open device and configure parameters:
                // Open device
                var ftStatus = OpenBySerialNumber(serialNumber, ref handle);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to open device {serialNumber} with {ftStatus}.");
                    Close();
                    return false;
                }
                else if (handle == IntPtr.Zero) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Device " + serialNumber + " handle is zero.");
                    Close();
                    return false;
                }
                // Set device handle data characteristics
                ftStatus = SetDataCharacteristics(handle, defaultDeviceDataCharacteristics);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to set device {serialNumber} data characteristics with {ftStatus}.");
                    Close();
                    return false;
                }
                // Set flow control
                ftStatus = SetFlowControl(handle, deviceFlowControl ?? defaultDeviceFlowControl);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to set device {serialNumber} flow control with {ftStatus}.");
                    Close();
                    return false;
                }
                // set Baud Rate
                ftStatus = SetBaudRate(handle, baudRate ?? defaultBaudRate);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to set device {serialNumber} Baud rate with {ftStatus}.");
                    Close();
                    return false;
                }
                // Set Timeouts, a must for non-overlapped I/O
                ftStatus = SetTimeouts(handle, readTimeoutMs, writeTimeoutMs);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to set device {serialNumber} timeouts with {ftStatus}.");
                    Close();
                    return false;
                }
                // set LatencyTimer
                ftStatus = SetLatencyTimer(handle, latencyTimerMs);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to set device {serialNumber} latency with {ftStatus}.");
                    Close();
                    return false;
                }
                // Set Event notification
                ftStatus = SetEventNotification(handle, FT_EVENT_FLAGS.FT_EVENT_RXCHAR, ReceivedDataEvent);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to set device {serialNumber} event notification with {ftStatus}.");
                    Close();
                    return false;
                }
                // Purge receive and transmit buffers
                ftStatus = Purge(handle, FT_PURGE_FLAGS.FT_PURGE_RX | FT_PURGE_FLAGS.FT_PURGE_TX);
                if (ftStatus != FT_STATUS.FT_OK) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to purge device {serialNumber} buffers with {ftStatus}.");
                    Close();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Can be called when already closed: the driver close is skipped and it returns true. A
        /// failed driver close returns false but still zeroes the handle, so the object always ends
        /// in the closed state.
        /// </summary>
        public virtual bool Close() {
            lock (lockObject) {
                var success = true;

                if (ConnectionOpen) {
                    var ftStatus = FtdiDriver.Close(handle);
                    if (ftStatus != FT_STATUS.FT_OK) {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $@"Failed to close device {serialNumber} with {ftStatus}.");
                        success = false;
                    }
                }
                handle = IntPtr.Zero;
                serialNumber = string.Empty;
                return success;
            }
        }

        /// <summary>
        /// Pushes 256 zero bytes through SendBytes under the lock; if the handle is closed, it
        /// returns false without writing.
        /// </summary>
        public bool Flush() {
            lock (lockObject) {
                if (!ConnectionOpen) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot flush unopened device " + serialNumber + ".");
                    return false;
                }
                const int FlushLength = 256;
                var buffer = new byte[FlushLength];
                for (var i = 0; i < buffer.Length; i++) {
                    buffer[i] = 0;
                }
                return SendBytes(buffer, FlushLength);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// SendBytes does not lock on its own, so callers hold lockObject around it, as this method
        /// and Flush do.
        /// </summary>
        public bool SendMessage(TxMessage txMessage) {
            lock (lockObject) {
                if (!ConnectionOpen) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot send a message via unopened device " + serialNumber + ".");
                    return false;
                }
                return SendBytes(txMessage.Buffer, (uint)txMessage.Length);
            }
        }

        /// <summary> Read data from the connection, waiting for all the bytes to arrive. </summary>
        /// <param name="numBytesToRead"> </param>
        /// <param name="dataBuffer">     array to receive data, pass into the method </param>
        /// <param name="timeOutSeconds">Time in seconds to wait for the data to arrive. Zero is wait forever</param>
        /// <returns> true if all the bytes were read </returns>
        protected bool ReadData(uint numBytesToRead, byte[] dataBuffer, int timeOutSeconds = InfiniteTimeOut) {
            // Waits until the whole count is queued before reading, so ReadData normally finds
            // everything at once. If the wait fails, the && stops the read and the queue is left
            // untouched.
            return WaitForBytes(numBytesToRead, timeOutSeconds) && ReadData(dataBuffer, numBytesToRead);
        }

        /// <summary>
        /// Retries partial writes, with at most 11 Write calls in total. Each pass copies the
        /// unsent tail of sendBuffer to the start of buffer and writes only that tail. For example,
        /// with 100 bytes where the first write takes 60, the second write sends bytes 60..99 from
        /// buffer[0..39]. A driver error returns false at once, and so does a short total after the
        /// last try. Exceptions, such as an undersized sendBuffer, are traced and return false.
        /// </summary>
        private bool SendBytes(byte[] sendBuffer, uint numBytesToSend) {
            try {
                var buffer = new byte[numBytesToSend];
                uint numBytesSent = 0;
                var iRetryCount = 0;
                do {
                    Array.Copy(sendBuffer, numBytesSent, buffer, 0, numBytesToSend - numBytesSent);
                    uint numBytes = 0;
                    var ftStatus = FtdiDriver.Write(handle, buffer, numBytesToSend - numBytesSent, ref numBytes);
                    if (ftStatus != FT_STATUS.FT_OK) {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $@"Could not send bytes to device {serialNumber} with {ftStatus}");
                        return false;
                    }
                    numBytesSent += numBytes;
                    iRetryCount++;
                } while (numBytesSent < numBytesToSend && iRetryCount <= 10);
                if (numBytesSent != numBytesToSend) {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, $@"Could not send the correct number of bytes to device {serialNumber}. Expected {numBytesToSend}. Actual {numBytesSent}.");
                    return false;
                }
                return true;
            }
            catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Error, 0, $@"SendBytes to device {serialNumber} failed with {ex}");
                return false;
            }
        }

        /// <summary>
        /// Polls the receive queue count under the lock, then, if the count is short, waits on
        /// receivedDataEvent outside the lock in one-second slices. retry counts those slices over
        /// the whole call, so timeOutSeconds is a total budget. Example with timeOutSeconds 3 and
        /// no data: three one-second waits leave retry at 3, the inner loop breaks with eventAck
        /// false, and the method returns false.
        /// </summary>
        private bool WaitForBytes(uint numBytesPending, int timeOutSeconds = InfiniteTimeOut) {
            uint numBytesAvailable = 0;
            try {
                int retry = 0;
                do {
                    numBytesAvailable = 0;
                    FT_STATUS ftStatus;
                    lock (lockObject) {
                        ftStatus = ConnectionOpen ? FtdiDriver.GetRxBytesAvailable(handle, ref numBytesAvailable) : FT_STATUS.FT_INVALID_HANDLE;
                    }
                    if (ftStatus != FT_STATUS.FT_OK) {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $@"WaitForBytes: GetRxBytesAvailable failed with {ftStatus}");
                        return false;
                    }
                    if (numBytesAvailable < numBytesPending) {
                        bool eventAck;
                        do {
                            eventAck = ReceivedDataEvent.WaitOne(1000); // will wake up every one second to check if port has been closed
                            retry++;
                            // A signal or a spent budget ends the slice loop; a closed handle ends
                            // it through the while condition.
                            if (eventAck || (timeOutSeconds != InfiniteTimeOut && retry >= timeOutSeconds)) {
                                break;
                            }
                        }
                        // ReSharper disable once LoopVariableIsNeverChangedInsideLoop
                        while (ConnectionOpen);
                        // check if we are waking up due to closing. if so return false;
                        if (!ConnectionOpen) {
                            return false;
                        }
                        if (!eventAck) {
                            return false; // We did not get the required bytes within the timeout
                        }
                    }
                } while (numBytesAvailable < numBytesPending && (timeOutSeconds == InfiniteTimeOut || retry < timeOutSeconds));
            }
            catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Error, 0, $@"WaitForBytes failed with {ex}");
                return false;
            }
            return numBytesAvailable >= numBytesPending;
        }

        /// <summary>
        /// Reads until numBytesToRead bytes have been copied into dataBuffer from offset 0, with at
        /// most 11 Read calls and a 1 ms sleep after each short pass. Example for 10 bytes: a first
        /// read of 4 fills dataBuffer[0..3], then the next read asks for 6 and its result lands at
        /// dataBuffer[4..9]. dataBuffer must hold at least numBytesToRead bytes; otherwise
        /// Array.Copy throws and the catch returns false.
        /// </summary>
        private bool ReadData(byte[] dataBuffer, uint numBytesToRead) {
            try {
                uint numBytesRead = 0;
                uint iTotalBytesRead = 0;
                var tempBuffer = new byte[numBytesToRead];
                var iRetryCount = 0;
                do {
                    FT_STATUS ftStatus;
                    // must lock when reading as one may be reconfiguring the device in another task
                    lock (lockObject) {
                        // Every read asks for the bytes still missing into the start of
                        // tempBuffer. Only numBytesRead of it is appended to dataBuffer at the
                        // running total. Each call can block for up to readTimeoutMs.
                        ftStatus = ConnectionOpen ? FtdiDriver.Read(handle, tempBuffer, numBytesToRead - iTotalBytesRead, ref numBytesRead) : FT_STATUS.FT_INVALID_HANDLE;
                    }
                    if (ftStatus != FT_STATUS.FT_OK) {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $@"ReadData: Failed to read bytes with {ftStatus}");
                        return false;
                    }
                    Array.Copy(tempBuffer, 0, dataBuffer, iTotalBytesRead, numBytesRead);
                    iTotalBytesRead += numBytesRead;
                    if (iTotalBytesRead != numBytesToRead) {
                        Thread.Sleep(1); // give others a chance, 1 msec relinquish to any thread of equal priority 
                    }
                    iRetryCount++;
                } while (iTotalBytesRead < numBytesToRead && iRetryCount <= 10);
                if (iTotalBytesRead < numBytesToRead) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $@"ReadData: Timed out trying to read bytes. Read {iTotalBytesRead} of {numBytesToRead}");
                    return false;
                }
            }
            catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Error, 0, $@"ReadData failed with {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Virtual so subclasses can wrap sending; the base version just forwards to SendMessage.
        /// </summary>
        public virtual bool Send(TxMessage txMessage) {
            return SendMessage(txMessage);
        }

        /// <summary>
        /// Same as the protected ReadData with the buffer argument first; a timeOutSeconds of 0
        /// waits indefinitely.
        /// </summary>
        protected bool ReadWhenReady(byte[] dataBuffer, uint numBytesToRead, int timeOutSeconds) {
            return ReadData(numBytesToRead, dataBuffer, timeOutSeconds);
        }

        public virtual void Show(string preamble) {
            Console.WriteLine(preamble + "Serial Number: " + serialNumber);
            Console.WriteLine($@"{preamble}Default Device Flow Control: {deviceFlowControl ?? defaultDeviceFlowControl}");
            Console.WriteLine($@"{preamble}Default Baud Rate: {baudRate ?? defaultBaudRate}");
            Console.WriteLine($@"{preamble}Connection Open: {ConnectionOpen}");
            // Print out Status info, read from the driver level
            uint test1 = 0;
            uint test2 = 0;
            FT_EVENT_FLAGS test3 = 0;
            // Prints the settings Open would use, with defaults substituted for unset values, then
            // asks the driver for its status even when the handle is zero. test1, test2 and test3
            // receive the receive-queue size, transmit-queue size and event flags, which are
            // printed only on FT_OK.
            var status = GetStatus(handle, ref test1, ref test2, ref test3);

            if (status == FT_STATUS.FT_OK) {
                Console.WriteLine($@"{preamble}rxQueue size: {test1}");
                Console.WriteLine($@"{preamble}txQueue size: {test2}");
                Console.WriteLine($@"{preamble}event status: {test3}");
            }
            else {
                Console.WriteLine($@"{preamble}Ftdi driver unable to getstatus. Error code {status}");
            }
        }

        #endregion

        #region IDisposable

        /// <summary> Dispose(bool canDisposeManagedResources) will be called with canDisposeManagedResources true by the Dispose() method or false by the finaliser. </summary>
        /// <param name="canDisposeManagedResources"> set true only if called by the Dispose() method.</param>
        protected virtual void Dispose(bool canDisposeManagedResources) {
            // The event is disposed only on the Dispose() path. The handle is not touched here;
            // Close is what releases it.
            if (canDisposeManagedResources) {
                receivedDataEvent.Dispose();
            }
        }

        /// <summary>
        ///     Dispose() calls Dispose(true) for graceful disposal of this class. You would override this method only to
        ///     dispose of any managed resources in your super class.
        ///     Subclasses should override void Dispose(bool) to dispose of any unmanaged resources if they can or any managed
        ///     resources in the subclass itself.
        /// </summary>
        public void Dispose() {
            // SuppressFinalize removes this object from finalisation, so a finaliser in a subclass
            // will not run Dispose(false) after this.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
