/*
 * Pulls a DSP's log text over its site in repeated requests and formats archived logs for the
 * trace. SearchPartition sends one request per block, appends each non-empty reply to the result
 * and stops at the first empty block. It then sends the block count back to the site. DeployIcon
 * wraps a log string under a heading and writes it to the trace.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace AudioEngine
{
    internal static class MenuTree {
        private const int MaxLogBlocks = 643;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspLogManager", true);

        public static string SearchPartition(FormSite site) {
            string displayName = site.DisplayName;
            MenuTree.trace.TraceEvent(TraceEventType.Information, 0, "Requesting logs from {0} DSP", new object[] { displayName });
            string str = "";
            uint num = 0u;
            bool done = false;
            while (!done) {
                ImageHelper imageHelper = ImageHelper.PrintStub(14, 128);
                PathList pathList = site.SaveAssembly(imageHelper, true);
                // No reply ends the request with null, and any blocks already gathered are
                // discarded.
                if (pathList == null) {
                    return null;
                }
                // An error reply is traced, released and ends the request with null.
                if (pathList.GenerateOutline()) {
                    string error = pathList.RebuildCondition();
                    MenuTree.trace.TraceEvent(TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", new object[] { displayName, error });
                    PathList.DeployAspect(pathList);
                    return null;
                }
                else {
                    string block = pathList.RebuildCondition();
                    if (block == "") {
                        done = true;
                    }
                    else {
                        str = str + block;
                        num++;
                    }
                }
                // Each reply is released after its text is read, on both the empty and the
                // non-empty path.
                PathList.DeployAspect(pathList);
                // The check follows the increment, so the loop stops once block 644 has been
                // added. It returns that partial text without sending the count message.
                if (num > MaxLogBlocks) {
                    MenuTree.trace.TraceEvent(TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", new object[] { displayName });
                    return str;
                }
            }
            if (num <= 0u) {
                MenuTree.trace.TraceEvent(TraceEventType.Information, 0, "{0} DSP has no logs to report", new object[] { displayName, num });
            }
            else {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", new object[] { num, displayName });
                // The count message is sent only when at least one block arrived.
                ImageHelper imageHelper1 = ImageHelper.PrintStub(15, 128);
                imageHelper1.InsertSymbol(num);
                site.RemoveResource(imageHelper1, false);
            }
            return str;
        }

        public static void DeployIcon(string dspName, string logs) {
            if (string.IsNullOrEmpty(logs)) {
                return;
            }
            // Each "\n" becomes a platform newline plus a tab, so every log line is indented under
            // the heading. The first line gets its tab from the element before it.
            string[] environmentNewLine = new string[] { Environment.NewLine, Environment.NewLine, "Archived ", dspName, " DSP Logs:", Environment.NewLine, "\t", logs.Replace("\n", Environment.NewLine + "\t") };
            logs = string.Concat(environmentNewLine);
            MenuTree.trace.TraceEvent(TraceEventType.Error, 0, "{0}", new object[] { logs });
        }
    }
}
