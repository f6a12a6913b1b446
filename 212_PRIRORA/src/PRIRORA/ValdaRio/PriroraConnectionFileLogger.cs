/*
 * Writes the bytes a connection sends and reads to a text file from a background thread. Callers
 * enqueue copies of their bytes into a concurrent queue. After DeviceConnectionOpened starts the
 * thread, it drains the queue every 100ms until DeviceConnectionClosed clears isLogging or the
 * application shuts down, and then writes whatever remains followed by a closing line.
 * InitialiseCommsLogger must run before DeviceConnectionOpened, because that method starts the
 * thread InitialiseCommsLogger creates.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ValdaRio
{
    public class PriroraConnectionFileLogger : ILogsCommunications
    {
        private Thread logThread;
        private bool isLogging;
        private readonly ConcurrentQueue<LogEntry> pendingEntries = new ConcurrentQueue<LogEntry>();
        /// <summary>
        /// The file name carries the creation time as a file-time value, so loggers created at
        /// different times write to different files.
        /// </summary>
        private readonly string logFileName = string.Format("PriroraConnection_{0}.txt", DateTime.Now.ToFileTimeUtc());
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PriroraConnectionFileLogger", SourceLevels.Information);

        public void InitialiseCommsLogger()
        {
            PriroraAssert.Assert(logThread == null, "Trying to create multiple communication log to file threads");
            logThread = new Thread(WriteLogEntries)
            {
                IsBackground = true,
                Name = "PriroraConnection Log Message Thread"
            };
            ThreadManager.Add(logThread);
        }

        public void DeviceConnectionOpened()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Device Opened. Starting logging");
            // isLogging is set before Start, so the writer loop does not exit on its first check.
            isLogging = true;
            logThread.Start();
        }

        public void DeviceConnectionClosed()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Device Closed. Finishing logging");
            isLogging = false;
        }

        public void LogTransmittedBytes(byte[] bytes, uint numBytesWritten)
        {
            pendingEntries.Enqueue(new LogEntry(bytes, (int)numBytesWritten, true));
        }

        public void LogReceivedBytes(byte[] bytes, uint numBytesReceived)
        {
            pendingEntries.Enqueue(new LogEntry(bytes, (int)numBytesReceived, false));
        }

        private void WriteLogEntries()
        {
            ThreadManager.Add((string)null);
            var path = Path.Combine(Environment.CurrentDirectory, logFileName);
            trace.TraceEvent(TraceEventType.Information, 0, "Logging to " + path);
            using (var streamWriter = new StreamWriter(path))
            {
                while (isLogging && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Entries are written in enqueue order, each formatted by LogEntry.ToString.
                    while (pendingEntries.TryDequeue(out var entry))
                    {
                        streamWriter.Write(entry);
                    }
                    Thread.Sleep(100);
                }
                while (pendingEntries.TryDequeue(out var remainingEntry))
                {
                    streamWriter.Write(remainingEntry);
                }
                streamWriter.Write("Connection was closed");
            }
        }

        private class LogEntry
        {
            public readonly bool IsSent;
            public readonly long Timestamp;
            public readonly byte[] Bytes;

            /// <summary>
            /// Copies the first count bytes, so later reuse of the caller's buffer cannot change
            /// the entry. The timestamp is in raw Stopwatch ticks, not wall-clock time.
            /// </summary>
            public LogEntry(byte[] bytes, int count, bool isSent)
            {
                Timestamp = Stopwatch.GetTimestamp();
                IsSent = isSent;
                Bytes = new byte[count];
                Buffer.BlockCopy(bytes, 0, Bytes, 0, count);
            }

            /// <summary>
            /// Produces one line per entry: ticks, direction, then the bytes as hex pairs joined by
            /// dashes, for example 01-A2-FF.
            /// </summary>
            public override string ToString()
            {
                var direction = IsSent ? "Sent" : "Read";
                return $"{Timestamp}: {direction} | {BitConverter.ToString(Bytes)}{Environment.NewLine}";
            }
        }
    }
}
