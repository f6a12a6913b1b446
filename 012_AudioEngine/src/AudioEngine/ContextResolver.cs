/*
 * Fetches a DSP's stored logs over its connection in repeated blocks and writes archived logs into
 * this process's trace. CheckComponent loops over request and reply until an empty block arrives,
 * then acknowledges the count. CleanAspect takes log text and records it as one indented Error
 * event.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal static class ContextResolver
    {
        #region Private Fields

        /// <summary>
        /// Caps both error replies and text blocks. The checks use greater-than, so the 644th of
        /// either ends the loop.
        /// </summary>
        private const int maxBlocks = 643;
        private static readonly SeverityTraceSource SeveritySrc = new SeverityTraceSource("DspLogManager", System.Diagnostics.SourceLevels.Information);

        #endregion

        #region Public Methods

        /// <summary>
        /// Requests blocks until an empty block arrives, then acknowledges with the number of
        /// blocks received. Returns null if any reply is missing, and anything gathered so far is
        /// dropped. An error reply is logged and the request is sent again without counting a
        /// block. If more than maxBlocks error replies arrive, null is returned.
        /// </summary>
        public static string CheckComponent(Connection connection)
        {
            string dspName = connection.DisplayName;
            SeveritySrc.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requesting logs from {0} DSP", dspName);
            string logs = "";
            uint blockCount = 0;
            uint errorCount = 0;
            bool finished = false;
            while (!finished)
            {
                TxMessage request = TxMessage.Allocate(14, 128);
                ConnectionConverter reply = connection.CloseReference(request, true);
                if (reply == null)
                {
                    return null;
                }
                // SearchPath returning true is what classifies a reply as an error; its text goes
                // only to the trace, never into the logs.
                if (reply.SearchPath() == true)
                {
                    string error = reply.LoadTextFile();
                    SeveritySrc.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", dspName, error);
                    errorCount++;
                }
                else
                {
                    var block = reply.LoadTextFile();
                    if (block == "")
                    {
                        finished = true;
                    }
                    else
                    {
                        logs += block;
                        blockCount++;
                    }
                }
                // Every received reply reaches HideTreeNode, whether it carried an error, a block
                // or the empty end marker, before either limit is checked.
                ConnectionConverter.HideTreeNode(reply);
                if (errorCount > maxBlocks)
                {
                    return null;
                }
                // Hitting the block limit returns the text gathered so far without sending the
                // acknowledgement below, so the DSP gets no count in that case.
                if (blockCount > maxBlocks)
                {
                    SeveritySrc.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", dspName);
                    return logs;
                }
            }
            // The type 15 acknowledgement carrying the count is sent only when at least one block
            // arrived. For example, three blocks followed by an empty one send the count 3.
            if (blockCount > 0)
            {
                SeveritySrc.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", blockCount, dspName);
                TxMessage acknowledge = TxMessage.Allocate(15, 128);
                acknowledge.AddUInt(blockCount);
                connection.SendMessage(acknowledge, false);
            }
            else
            {
                SeveritySrc.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} DSP has no logs to report", dspName);
            }

            // With no blocks this is the empty string, not null, so callers can tell "no logs"
            // apart from a missing reply.
            return logs;
        }

        public static void CleanAspect(string dspName, string logs)
        {
            if (string.IsNullOrEmpty(logs))
                return;

            // Each "\n" becomes a NewLine followed by a tab, so "a\nb" is logged as the header and
            // then "\ta" and "\tb" on separate lines.
            logs = System.Environment.NewLine + System.Environment.NewLine + @"Archived " + dspName + @" DSP Logs:" + System.Environment.NewLine +
                          "\t" + logs.Replace("\n", System.Environment.NewLine + "\t");
            // The text is passed as the argument to a "{0}" format, so braces inside the logs are
            // not parsed as placeholders. It is recorded at Error level under the DspLogManager
            // source.
            SeveritySrc.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"{0}", logs);
        }

        #endregion
    }
}
