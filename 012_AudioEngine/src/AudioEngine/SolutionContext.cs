/*
 * Pulls a DSP's error logs block by block over a request/response exchange and formats archived
 * logs for the trace output. LoadEditor keeps requesting until the DSP sends an empty block or an
 * error reply, concatenates the blocks, and sends back the count received when it is non-zero;
 * CopyResource writes a given log text under a header with every line indented.
 */
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    ///     Manage Dsp Error logs
    /// </summary>
    internal static class SolutionContext
    {
        private const int MaxLogBlocks = 643;
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("DspLogManager", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        ///     Get a log decription from the dsp as a string
        /// </summary>
        public static string LoadEditor(Connection connection)
        {
            var dspname = connection.DisplayName;
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Requesting logs from {0} DSP",
                dspname);
            var lines = "";
            uint n = 0;
            var more = false;
            // The loop runs until the flag is set, which only an error reply or an empty payload
            // does.
            while (!more)
            {
                var req = TxMessage.Allocate(14, 128);
                var resp = connection.ShowPackage(req, true);
                // No response returns null at once, and no count is sent back.
                if (resp == null)
                    return null;
                if (resp.DetachDisk())
                {
                    // An error reply is logged and ends the request without counting a block.
                    var error = resp.NavigateImage();
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Receiving logs failed with error from {0} DSP: {1}", dspname, error);
                    more = true;
                }
                else
                {
                    var payload = resp.NavigateImage();
                    if (payload == "")
                    {
                        more = true;
                    }
                    else
                    {
                        lines += payload;
                        n++;
                    }
                }
                // Every response is handed to CommandTree.ReduceMethod after its text is read,
                // including error replies.
                CommandTree.ReduceMethod(resp);

                // Checked after counting, so the 644th block ends the request; the partial text is
                // returned and no count is sent back.
                if (n > MaxLogBlocks)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "{0} DSP: Number of blocks of logs received exceeded maximum", dspname);
                    return lines;
                }
            }

            if (n > 0)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Received {0} block(s) of logs from {1} DSP", n, dspname);

                // The message carries the number of blocks taken, e.g. 3 after three non-empty
                // blocks.
                var req = TxMessage.Allocate(15, 128);
                req.AddUInt(n);
                connection.SendMessage(req, false);
            }
            else
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "{0} DSP has no logs to report", dspname);
            }
            return lines;
        }

        /// <summary>
        ///     Report dsp logs
        /// </summary>
        public static void CopyResource(string dspName, string logs)
        {
            if (string.IsNullOrEmpty(logs)) return;

            // Each newline becomes a platform newline plus a tab, so every log line is indented
            // under the heading; the result is traced at Error level.
            logs = Environment.NewLine + Environment.NewLine + "Archived " + dspName + " DSP Logs:" +
                   Environment.NewLine + "\t" + logs.Replace("\n", Environment.NewLine + "\t");
            Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0}", logs);
        }
    }
}
