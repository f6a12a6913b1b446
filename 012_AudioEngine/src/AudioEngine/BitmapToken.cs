/*
 * Reads the DSP's log through repeated request and response blocks, appending each non-empty block
 * to one string until the DSP reports an error, sends an empty block or passes the block cap. When
 * blocks arrived and the loop ended normally, a second command carrying the block count is sent
 * afterwards. OrderDisk formats a collected log and writes it to the error trace.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class BitmapToken
    {
        private const int MaxNumBlocksToGet = 643;
        private static SeverityTraceSource Logger = new SeverityTraceSource("DspLogManager", true);

        private readonly ContextDictionary m_settings;

        public BitmapToken(ContextDictionary settings)
        {
            m_settings = settings;
        }

        public string SearchServer()
        {
            Logger.TraceEvent(TraceEventType.Information, 0, "Requesting logs from DSP");
            string savedLog = string.Empty;
            uint numBlocks = 0;
            bool done = false;
            while (!done)
            {
                PathDesigner sysCmdOp = PathDesigner.ShowDockingPane(14, 8192);
                sysCmdOp.SearchPackage();

                // A null result aborts at once with null, dropping any blocks already collected
                // and skipping the count command.
                TextFileScope sysCmdResult = m_settings.ExtractToolbar(sysCmdOp, true);
                if (sysCmdResult == null)
                {
                    return null;
                }
                
                bool sysCmdErr = sysCmdResult.ChangeGroup();
                // A DSP error ends the loop, as does an empty block or the block limit.
                if (sysCmdErr)
                {
                    // Internal error
                    string sysCmdErrorMessage = sysCmdResult.DeployDisk();
                    Logger.TraceEvent(TraceEventType.Error, 0, "Receiving logs failed with error from DSP: {0}", sysCmdErrorMessage);
                    done = true;
                }
                else
                {
                    // Get info from DSP
                    string nextControl = sysCmdResult.DeployDisk();
                    if (nextControl == string.Empty)
                    {
                        done = true;
                    }
                    else
                    {
                        savedLog += nextControl;
                        ++numBlocks;
                    }
                }
                // Released on every pass, after either branch and before the limit check can
                // return.
                TextFileScope.ClearTextFile(sysCmdResult);

                // The test is strictly greater, so the 644th appended block trips it and at most
                // 644 blocks are read; the early return also skips the count command below.
                if (numBlocks > BitmapToken.MaxNumBlocksToGet)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Number of blocks of logs received exceeded maximum");
                    return savedLog;
                }
            }

            if (numBlocks > 0)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "Received {0} block(s) of logs from DSP", numBlocks);

                var executor = PathDesigner.ShowDockingPane(15, 8192);
                // Only non-empty blocks were counted, so this is the number of blocks appended to
                // savedLog.
                executor.PrintFile(numBlocks);
                executor.SearchPackage();

                m_settings.DisconnectBookmark(executor, false);
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "DSP has no logs to report", numBlocks);
            }
            return savedLog;
        }

        public void OrderDisk(string logFile)
        {
            if (String.IsNullOrEmpty(logFile))
            {
                return;
            }

            // For "a\nb" the result is two newlines, the heading, a newline, then tab plus "a", a
            // newline, then tab plus "b", so each log line is indented under the heading.
            logFile = Environment.NewLine + Environment.NewLine + "Archived DSP Logs:" + Environment.NewLine + '\t' + logFile.Replace("\n", Environment.NewLine + '\t');

            Logger.TraceEvent(TraceEventType.Error, 0, "{0}", logFile);
        }
    }
}
