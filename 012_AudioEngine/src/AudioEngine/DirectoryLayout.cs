namespace AudioEngine
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A class implementing the FPGA log retrieval feature.
    /// No state is maintained, so all methods are static
    /// </summary>
    internal static class DirectoryLayout
    {
        /// <summary>
        /// Maximum number of blocks of logging to advance through. This is how many logging/BackLog transactions can happen.
        /// </summary>
        private const int MaxBlockCount = 643;

        /// <summary>
        /// Class trace
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspLogManager", true);

        /// <summary>
        /// Requests, receives and parses FPGA log from connection.
        /// <para>this is a synchronous call, so is intended to be called from a dedicated thread</para>
        /// </summary>
        /// <param name="connection">
        /// The device connection.
        /// </param>
        /// <returns>Null if no response.</returns>
        public static string SearchDevice(Connection connection)
        {
            var name = connection.DisplayName;
            trace.TraceEvent(TraceEventType.Information, 0, "Requesting logs from {0} DSP", name);

            var concatenatedLogs = "";
            // The count is needed for the acknowledge message sent after the loop.
            uint blockCount      = 0; // Always need the number of blocks
            uint errorCount      = 0;
            var moreToRead       = false;
            // The flag name is inverted: the loop runs until an empty block marks the end of the
            // logs.
            while (!moreToRead)
            {
                var msg      = TxMessage.Allocate(14, 128); // logs read request
                var response = connection.ExitContext(msg, true);
                if (response == null)
                {
                    return null;
                }

                var error = response.DetachComponent();
                // An error reply does not end the loop, so the request is repeated until the block
                // cap is passed or a reply is missing.
                if (error)
                {
                    var errorString = response.DeleteAspect();
                    errorCount++;
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Receiving logs failed with error from {0} DSP: {1}",
                        name,
                        errorString);
                }
                else
                {
                    var logsMaybe = response.DeleteAspect();
                    // An empty string from the DSP marks that no logs are left.
                    if (logsMaybe == "")
                    {
                        moreToRead = true;
                    }
                    else
                    {
                        concatenatedLogs += logsMaybe;
                        blockCount++;
                    }
                }

                // Each reply is released before the next request, including error replies.
                FileService.OrderLine(response);

                // The cap stops the loop if the DSP never sends the empty end block; the logs
                // gathered so far are returned without an acknowledge.
                if (blockCount + errorCount > MaxBlockCount)
                {
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "{0} DSP: Number of blocks of logs received exceeded maximum",
                        name);
                    return concatenatedLogs;
                }
            }

            // Send the number of blocks
            // Cannot just count the messages, because if there were no logs at all, there would be no messages and
            //  the device would be waiting until the message timeout before taking any further actions on this connection
            if (blockCount > 0)
            {
                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Received {0} block(s) of logs from {1} DSP",
                    blockCount,
                    name);
                var msg = TxMessage.Allocate(15, 128); // logs read acknowledge
                // The DSP is told how many blocks were received.
                msg.AddUInt(blockCount);
                connection.SendMessage(msg, false);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "{0} DSP has no logs to report", name, blockCount);
            }

            return concatenatedLogs;
        }

        /// <summary>
        /// Stores log files.
        /// </summary>
        /// <param name="deviceName">
        /// The device name.
        /// </param>
        /// <param name="logs">
        /// The concatenated logs.
        /// </param>
        public static void AllocateTemplate(string deviceName, string logs)
        {
            // Null or empty logs are not archived.
            if (string.IsNullOrEmpty(logs))
            {
                return;
            }

            // Every newline becomes the platform newline plus a tab, so archived lines stay
            // indented under the header.
            logs = System.Environment.NewLine + System.Environment.NewLine
                 + "Archived " + deviceName + " DSP Logs:" + System.Environment.NewLine + "\t" + logs.Replace("\n", System.Environment.NewLine + "\t");

            // Logged at error level, so the archive is written even when the trace filters lower
            // levels.
            trace.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
        }
    }
}
