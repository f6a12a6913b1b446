/*
 * Pulls DSP log text from a device block by block and writes archived logs to a trace source.
 * ChangeMemory sends request message 14 on each pass and appends every non-empty reply to a
 * buffer. It stops on an empty reply, on an error reply, or once the block cap is passed. If at
 * least one block arrived through a normal finish, it sends message 15 carrying the block count.
 * RebuildPath takes log text like that and writes it as one indented error trace entry.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal static class ComponentDictionary
    {
        /// <summary>
        /// The loop goes on while the count is at most 643. The method therefore gives up right
        /// after the 644th block is appended, when the count reaches 644.
        /// </summary>
        private const uint MaxLogBlocks = 643u;
        private static readonly SeverityTraceSource SlKernelSlave = new SeverityTraceSource("DspLogManager", SourceLevels.Information);

        public static string ChangeMemory(Connection device)
        {
            var prAsset = device.DisplayName;

            ComponentDictionary.SlKernelSlave.TraceEvent(TraceEventType.Information,
                                                         0,
                                                         "Requesting logs from {0} DSP", prAsset);
            var logsStringBuilder = new StringBuilder();
            var linkLogBlockCount = 0u;
            var linkNoLogs = false;
            // The loop ends on an empty block, on an error reply, or on the block cap.
            while (!linkNoLogs)
            {
                var txtOpenMessage = TxMessage.Allocate(14, 128);

                var fSink = device.HideResource(txtOpenMessage, true);
                // A null reply returns null at once. Any text already gathered is discarded and
                // message 15 is not sent.
                if (fSink == null)
                {
                    return null;
                }

                // On the error branch, the reply text is logged rather than appended, and it does
                // not count as a block.
                if (fSink.HideResource())
                {
                    var dwBootMemory = fSink.RebuildStub();
                    ComponentDictionary.SlKernelSlave.TraceEvent(TraceEventType.Error,
                                                                 0,
                                                                 "Receiving logs failed with error from {0} DSP: {1}", prAsset,
                                                                 dwBootMemory);
                    linkNoLogs = true;
                }
                else
                {
                    var pMessage = fSink.RebuildStub();
                    if (pMessage == "")
                    {
                        linkNoLogs = true;
                    }
                    else
                    {
                        logsStringBuilder.Append(pMessage);
                        linkLogBlockCount++;
                    }
                }

                // This runs for every non-null reply, including error and empty ones, before the
                // cap check can return.
                ActivityInvoker.CopyConfig(fSink);
                if (linkLogBlockCount <= ComponentDictionary.MaxLogBlocks)
                {
                    continue;
                }

                ComponentDictionary.SlKernelSlave.TraceEvent(TraceEventType.Error,
                                                             0,
                                                             "{0} DSP: Number of blocks of logs received exceeded maximum",
                                                             prAsset);
                // Leaving through the cap returns the partial text but skips the message 15
                // acknowledgement below.
                return logsStringBuilder.ToString();
            }

            // Only send if there are logs
            if (linkLogBlockCount > 0u)
            {
                ComponentDictionary.SlKernelSlave.TraceEvent(TraceEventType.Information,
                                                             0,
                                                             "Received {0} block(s) of logs from {1} DSP", linkLogBlockCount, prAsset);

                // The count sent here is the number of non-empty blocks appended, not the number
                // of requests. The final empty or error reply is not included.
                var objProps = TxMessage.Allocate(15, 128);
                objProps.AddUInt(linkLogBlockCount);
                device.SendMessage(objProps, false);
            }
            else
            {
                ComponentDictionary.SlKernelSlave.TraceEvent(TraceEventType.Information,
                                                             0,
                                                             "{0} DSP has no logs to report", prAsset);
            }

            return logsStringBuilder.ToString();
        }

        public static void RebuildPath(string deviceIdentity,
            string dspLogs)
        {
            // Null or empty log text produces no trace entry at all.
            if (string.IsNullOrEmpty(dspLogs))
            {
                return;
            }

            // For example, deviceIdentity "A" and logs "x\ny" give two blank lines, then "Archived
            // A DSP Logs:", then "\tx" and "\ty" on separate lines.
            dspLogs = Environment.NewLine + Environment.NewLine
                                          + "Archived " + deviceIdentity + " DSP Logs:" + Environment.NewLine + "\t" +
                                          dspLogs.Replace("\n", Environment.NewLine + "\t");
            // The text is passed as an argument to "{0}" rather than used as the format string, so
            // braces inside the logs are not read as format items.
            ComponentDictionary.SlKernelSlave.TraceEvent(TraceEventType.Error,
                                                         0,
                                                         "{0}", dspLogs);
        }
    }
}
