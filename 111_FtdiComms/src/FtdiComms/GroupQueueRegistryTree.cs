/*
 * Drives one FTDI USB serial device through the CommsDriver base. Open creates the FTDI handle by
 * serial number and configures it, SendMessage and Flush write to it, and the protected ReadData
 * waits on a receive signal and then reads a fixed number of bytes. Every device call takes
 * userLock, which FtdiLock exposes so that callers can hold it across several calls. The
 * dataReceived AutoResetEvent is handed to the driver in Open and is what WaitForData blocks on.
 * Open must succeed before the other calls do anything. Close and DropFtdiDevice release the
 * handle, and with a null handle most calls return false.
 */
using System;
using System.Diagnostics;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FtdiComms
{
    /// <summary>
    /// Driver class for Ftdi devices
    /// </summary>
    public sealed class FtdiCommsDriver : CommsDriver
    {
        #region Fields

        /// <summary>
        /// Timeout (ms) for any USB transfer operations to complete
        /// </summary>
        private const int UsbTransferTimeout = 5000;

        /// <summary>
        /// Timeout (ms) for FlushInput to cancel (see Flush())
        /// </summary>
        private const int FlushCancelTimeout = 5000;

        /// <summary>
        /// Number of retries for standard mode
        /// </summary>
        private const int StandardModeRetries = 2;

        /// <summary>
        /// Handle to the FTDI driver
        /// </summary>
        private FTDI ftdiDevice;

        /// <summary>
        /// Serial number of the open device
        /// </summary>
        private string openDeviceSerial;

        /// <summary>
        /// User lock data
        /// </summary>
        private readonly object userLock = new object();

        /// <summary>
        /// Signal to Check Methods that the device has data
        /// </summary>
        private readonly AutoResetEvent dataReceived = new AutoResetEvent(false);

        #endregion Fields

        /// <summary>
        /// Ctor
        /// </summary>
        public FtdiCommsDriver()
        {
        }

        /// <summary>
        /// Trace source
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FtdiCommsDriver", true);

        #region Properties

        /// <summary>
        /// Handle to the FTDI device, null if no device is open
        /// </summary>
        public FTDI FtdiDevice
        {
            get
            {
                return ftdiDevice;
            }
            // Only Open, Close and DropFtdiDevice assign the handle, so outside code can read it
            // but not replace it.
            private set
            {
                ftdiDevice = value;
            }
        }

        /// <summary>
        /// User lock data object
        /// </summary>
        public object FtdiLock
        {
            // Returns the same monitor object the driver locks on internally, so a caller that
            // holds it blocks every other device call on this driver until it releases it.
            get
            {
                return userLock;
            }
        }

        /// <summary>
        /// Device disposal function
        /// </summary>
        public void DropFtdiDevice()
        {
            // Close runs only while a serial is recorded, which happens only after a successful
            // Open.
            if (OpenDeviceSerial != null)
            {
                Close();
            }

            // The handle is nulled even when no serial was recorded, so a handle left assigned by
            // a rethrowing Open is dropped here without calling Close.
            FtdiDevice = null;
        }

        /// <summary>
        /// Returns serial number of open device, null if no device is open
        /// </summary>
        public string OpenDeviceSerial
        {
            get
            {
                return openDeviceSerial;
            }
            // Written only at the end of Open, after the lock is released and every setup step has
            // returned FT_OK.
            private set
            {
                openDeviceSerial = value;
            }
        }

        /// <summary>
        /// True if the device is open
        /// </summary>
        public override bool IsRunning
        {
            get
            {
                var locked = false;
                bool opened;
                try
                {
                    // Open holds userLock through its whole setup, so this never sees a handle
                    // that is still being configured or is about to be nulled.
                    Monitor.Enter(userLock, ref locked);
                    // The null test comes first so that IsOpen is only read on an existing handle;
                    // after Close nulls the handle, this reads false.
                    opened = FtdiDevice != null && FtdiDevice.IsOpen;
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(userLock);
                    }
                }

                return opened;
            }
        }

        #endregion Properties

        #region Public API

        /// <summary>
        /// Opens the device and sets default state
        /// </summary>
        /// <returns>true if devices opens successfully, otherwise false</returns>
        public override bool Open(string serialNumber)
        {
            // The outer try catches exceptions from any FTDI call in the setup, after the inner
            // finally has already released the lock.
            try
            {
                var locked = false;

                try
                {
                    Monitor.Enter(userLock, ref locked);

                    // Each Open creates a new handle, which stays assigned only if every later
                    // step succeeds; any failure nulls it before returning false.
                    FtdiDevice = new FTDI();
                    var status = FtdiDevice.OpenBySerialNumber(serialNumber);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to open device: " + status);
                        FtdiDevice = null;
                        return false;
                    }
                    // This check is reached only with FT_OK; it returns false when the call
                    // succeeded but the handle is not open, and no Close is tried because nothing
                    // was opened.
                    if (!FtdiDevice.IsOpen)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to verify device as open: " + status);
                        FtdiDevice = null;
                        return false;
                    }

                    // Set read and write timeout values, some operations are tested only on timeout
                    status = FtdiDevice.SetTimeouts(5000u, 5000u);
                    // From here on, each failing step closes the opened handle before nulling it,
                    // unlike the two checks above, where the device never opened.
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set SetTimeouts: " + status);
                        FtdiDevice.Close();
                        FtdiDevice = null;
                        return false;
                    }

                    // Automatic USB transfers every 2ms
                    status = FtdiDevice.SetLatency(2);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set latency: " + status);
                        FtdiDevice.Close();
                        FtdiDevice = null;
                        return false;
                    }

                    // Attach event for USB receive
                    status = FtdiDevice.SetEventNotification(1u, dataReceived);
                    // dataReceived is the same AutoResetEvent that WaitForData blocks on, so reads
                    // can only wake on receive signals once this step has succeeded.
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set notify: " + status);
                        FtdiDevice.Close();
                        FtdiDevice = null;
                        return false;
                    }

                    // Purge TX/RX FIFOs
                    status = FtdiDevice.Purge(3u);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to purge buffers: " + status);
                        FtdiDevice.Close();
                        FtdiDevice = null;
                        return false;
                    }

                    // ready for reading/writing
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(userLock);
                    }
                }
            }
            catch (Exception ex)
            {
                // The handle may be partly configured here, so Close is attempted only as a best
                // effort, and an exception from it is just logged.
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                try
                {
                    if (FtdiDevice != null)
                    {
                        FtdiDevice.Close();
                    }
                }
                catch (Exception)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Open: Failed to call close when open failed with exception: " + ex.Message);
                }

                // On rethrow, the null assignment below is skipped, so FtdiDevice keeps the handle
                // that Close was tried on.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                FtdiDevice = null;
                return false;
            }

            // Set outside the lock and only on success, so a failed Open leaves any previously
            // recorded serial unchanged.
            OpenDeviceSerial = serialNumber;
            return true;
        }

        /// <summary>
        /// Closes the device
        /// </summary>
        /// <returns>false if there is no device, otherwise true</returns>
        public override bool Close()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Close() called for device serial '{0}'", OpenDeviceSerial);
            try
            {
                var locked = false;
                try
                {
                    Monitor.Enter(userLock, ref locked);
                    // Only a null handle returns false; a handle that exists but is no longer open
                    // is left assigned, and the method still returns true.
                    if (FtdiDevice != null)
                    {
                        if (FtdiDevice.IsOpen)
                        {
                            try
                            {
                                FtdiDevice.Close();
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception: " + ex.Message);
                                // A rethrow passes through the finally, which releases the lock,
                                // and reaches the outer catch, which logs it again and swallows
                                // it, so Close still returns true and the handle stays assigned.
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }
                                // Ignore failed close
                            }

                            // The handle is cleared even if Close threw, but OpenDeviceSerial is
                            // never cleared, so DropFtdiDevice will keep calling close.
                            FtdiDevice = null;
                            trace.TraceEvent(TraceEventType.Information, 0, "FTDI Close() for device serial '{0}'", OpenDeviceSerial);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(userLock);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception: " + ex.Message);
                // Ignore failed close
            }
            return true;
        }

        /// <summary>
        /// Purges existing data
        /// </summary>
        /// <returns>true if operates without error</returns>
        public override bool Flush()
        {
            // Writes 256 zero bytes under the lock, using at most 11 Write calls, since
            // writeAttempts is checked against 10 only after each call.
            try
            {
                var zeroArray = new byte[256];
                var written = 0u;
                var totalWritten = 0;
                var writeAttempts = 0;

                // Zero out zero arrays
                for (var i = 0; i < zeroArray.Length; ++i)
                {
                    zeroArray[i] = 0;
                }

                var locked = false;
                try
                {
                    Monitor.Enter(userLock, ref locked);
                    if (FtdiDevice != null)
                    {
                        do
                        {
                            // Each call asks for the count still missing but always starts at
                            // index 0 of zeroArray; because every byte is zero, the bytes sent are
                            // the same. Example: if 200 are written first, the next call sends 56
                            // bytes from index 0.
                            var status = FtdiDevice.Write(zeroArray, zeroArray.Length - totalWritten, ref written);
                            if (status != FTDI.FT_STATUS.FT_OK)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "Flush: FTDI.Write returned error status {0}", status.ToString());
                                return false;
                            }
                            totalWritten += (int)written;
                            ++writeAttempts;
                        } while (totalWritten < zeroArray.Length && writeAttempts <= 10);

                        // A total below 256 after the attempt limit is logged and reported as a
                        // failure.
                        if (totalWritten != zeroArray.Length)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Flush: could not write all bytes. written {0}, total {1}", totalWritten, zeroArray.Length);
                            return false;
                        }
                    }
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(userLock);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Flush: Exception: " + ex.Message);
                return false;
            }

            // A null device returns true without writing anything.
            return true;
        }

        /// <summary>
        /// Sends command to the device
        /// </summary>
        /// <param name="command">command type</param>
        /// <returns>true if operates without error</returns>
        public override bool SendMessage(TxMessage command)
        {
            // The whole send runs under userLock, so the bytes of two SendMessage calls on this
            // driver never interleave on the wire.
            try
            {
                var locked = false;
                try
                {
                    Monitor.Enter(userLock, ref locked);
                    if (FtdiDevice != null)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessage {0}", command);
                        var written = 0u;

                        var index = 0;
                        var writes = 0;
                        // buffer is sized to the whole message and reused; each pass copies the
                        // unsent tail of command.Buffer to its start.
                        var buffer = new byte[command.Length];
                        do
                        {
                            // Example: with Length 10, if the first Write reports 6, index becomes
                            // 6, and the next pass copies bytes 6 to 9 into buffer[0..3] and
                            // writes 4.
                            Array.Copy(command.Buffer, index, buffer, 0, command.Length - index);
                            var status = FtdiDevice.Write(buffer, command.Length - index, ref written);
                            if (status != FTDI.FT_STATUS.FT_OK)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "SendMessage: FTDI.Write returned error status {0}", status.ToString());
                                return false;
                            }
                            // written comes back from the driver; adding it to index moves the
                            // copy start, and the loop stops at index == Length or after 11
                            // writes.
                            index += (int)written;
                            ++writes;
                        } while (index < command.Length && writes <= 10);

                        // A remainder after 11 writes returns false without a log entry, unlike a
                        // bad status.
                        if (index == command.Length)
                        {
                            // all sent
                        }
                        else
                        {
                            // failed to write all bytes
                            return false;
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "SendMessage: Device is NULL.");
                        return false;
                    }
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(userLock);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SendMessage: Exception: " + ex.Message);
                // When the process is not configured to terminate, the exception is logged and the
                // send is reported as failed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                return false;
            }

            return true;
        }

        #endregion Public API

        #region Internal API

        /// <summary>
        /// Internal API - reads n bytes from device
        /// </summary>
        /// <param name="byteCount">number of bytes, caller must ensure allocation</param>
        protected override bool ReadData(uint byteCount, byte[] buffer, int retries = 0)
        {
            // The read is skipped if the wait fails. retries counts the extra one-second waits for
            // the receive signal, and 0 means no limit.
            return WaitForData(byteCount, retries) && ReadData(buffer, byteCount);
        }
        #endregion Internal API

        #region Implementation

        /// <summary>
        /// Polls the queued byte count under the lock. While the count is below byteCount, it
        /// blocks on dataReceived outside the lock, so other threads can still send, and each
        /// wakeup leads to a new poll.
        /// </summary>
        private bool WaitForData(uint byteCount, int retries)
        {
            try
            {
                uint numRxBytes;
                do
                {
                    // Starts as an error so that a null handle, which skips the query, ends the
                    // wait with false.
                    var status = FTDI.FT_STATUS.FT_OTHER_ERROR;
                    numRxBytes = 0u;
                    var locked = false;
                    try
                    {
                        Monitor.Enter(userLock, ref locked);
                        if (FtdiDevice != null)
                        {
                            status = FtdiDevice.GetRxBytesAvailable(ref numRxBytes);
                        }
                    }
                    finally
                    {
                        if (locked)
                        {
                            Monitor.Exit(userLock);
                        }
                    }

                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "WaitForData: FTDI.GetRxBytesAvailable returned error status {0}", status.ToString());
                        return false;
                    }

                    if (numRxBytes < byteCount)
                    {
                        var count = 0;
                        bool result;
                        do
                        {
                            // Wait for signal from USB receive event, one second per attempt
                            result = dataReceived.WaitOne(1000);
                            // Checked after every signal or timeout, without the lock, so a handle
                            // nulled by Close or DropFtdiDevice on another thread ends the wait
                            // within about one second.
                            if (FtdiDevice == null)
                            {
                                return false;
                            }
                            // Example: retries 2 lets count reach 1, 2 and 3, so at most three
                            // one-second timeouts pass before false; with retries 0, count never
                            // advances and the loop waits until a signal arrives or the handle is
                            // nulled.
                            if (retries > 0)
                            {
                                ++count;
                            }
                        } while (!result && count <= retries);

                        // A signal only means that some data arrived; the outer loop polls again,
                        // and because the event auto-resets, several arrivals before a wait count
                        // as one signal.
                        if (!result)
                        {
                            return false;
                        }
                    }
                } while (numRxBytes < byteCount);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WaitForData: Exception: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads exactly byteCount bytes into buffer from index 0, which the caller must size to
        /// hold them. It makes up to 11 Read calls and releases the lock between them, so a send
        /// can run in the gaps.
        /// </summary>
        private bool ReadData(byte[] buffer, uint byteCount)
        {
            try
            {
                var read = 0u;
                var totalRead = 0u;
                // transfer is a scratch buffer that each Read fills from index 0; the received
                // part is then appended to buffer at totalRead.
                var transfer = new byte[byteCount];
                var reads = 0;
                do
                {
                    var status = FTDI.FT_STATUS.FT_OK;
                    var locked = false;
                    try
                    {
                        Monitor.Enter(userLock, ref locked);
                        if (FtdiDevice != null)
                        {
                            // The Read asks only for the bytes still missing, so a partial read
                            // never takes bytes of the next message.
                            status = FtdiDevice.Read(transfer, byteCount - totalRead, ref read);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    finally
                    {
                        if (locked)
                        {
                            Monitor.Exit(userLock);
                        }
                    }

                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ReadData: FTDI.Read returned error status {0}", status.ToString());
                        return false;
                    }

                    // Example: with byteCount 8 and 5 bytes from the first Read, the copy fills
                    // buffer[0..4]; the next Read asks for 3, which land in buffer[5..7].
                    Array.Copy(transfer, 0L, buffer, totalRead, read);
                    totalRead += read;

                    // The 1 ms pause gives more bytes time to arrive before the next Read, and it
                    // is skipped once every byte is in.
                    if (totalRead != byteCount)
                    {
                        Thread.Sleep(1);
                    }

                    ++reads;
                } while (totalRead < byteCount && reads <= 10);

                // Still short after 11 reads returns false with no log line, unlike a bad status
                // or an exception.
                if (totalRead < byteCount)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadData: Exception: " + ex.Message);
                return false;
            }

            return true;
        }

        #endregion Implementation
    }
}
