/*
 * Receives path copy commands from the assigner framework and forwards them to the shared
 * CopyManager. It accepts two argument shapes: a single source and destination pair, or a single
 * source with a list of destinations. Both shapes carry an optional set of automation sections.
 * Input checks both shapes independently rather than as alternatives. Any exception thrown during
 * the lookup or the copy is logged instead of reaching the caller.
 */
using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    class PathCopyAssignerFunction : AssignerFunction
    {
        public PathCopyAssignerFunction(string valueName, AssignerRegularity paramId, int syncObjLen, int syncTime, CopyManager serverApp) : base(valueName, paramId, syncObjLen, syncTime, DisplayAs.DisplayAsNothing) { m_serverApp = serverApp; }

        #region Private Data
        private readonly CopyManager m_serverApp;
        protected static readonly SeverityTraceSource SourceLogger = new SeverityTraceSource("PathCopyAssignerFunction");
        #endregion

        /// <summary>
        /// An argument of neither type fails both checks and leaves only the verbose log line
        /// behind.
        /// </summary>
        protected override void Input(ValueEventArgs valEvArg)
        {
            SourceLogger.TraceEvent(TraceEventType.Verbose, 0, "Input called with {0}", valEvArg.GetType());

            try
            {
                var channelCopyCmdArg = valEvArg as ChannelCopyCmdAssignerArgs;
                if (channelCopyCmdArg != null)
                {
                    SourceLogger.TraceEvent(TraceEventType.Verbose, 0, "Path Copy src[{0}] dst[{1}] AutoSections[{2}]", channelCopyCmdArg.SourcePathArgument, channelCopyCmdArg.DestPathArgument, channelCopyCmdArg.Params.AutoSections);
                    // AutoSections is read with a null-conditional operator, so a command without
                    // sections passes null to Copy rather than an empty list.
                    m_serverApp.Copy(channelCopyCmdArg.SourcePathArgument, channelCopyCmdArg.DestPathArgument, channelCopyCmdArg.Params.AutoSections?.ToList());
                }

                var channelCopyBatchCmdArg = valEvArg as ChannelCopyBatchCmdAssignerArgs;
                if (channelCopyBatchCmdArg != null)
                {
                    SourceLogger.TraceEvent(TraceEventType.Verbose, 0, "Path Copy src[{0}] dsts[{1}] AutoSections[{2}]", channelCopyBatchCmdArg.SourcePathArgument, channelCopyBatchCmdArg.DestPathsArgument, channelCopyBatchCmdArg.Params.AutoSections);
                    // The destinations are copied into a list to match the list overload of Copy.
                    m_serverApp.Copy(channelCopyBatchCmdArg.SourcePathArgument, channelCopyBatchCmdArg.DestPathsArgument.ToList(), channelCopyBatchCmdArg.Params.AutoSections?.ToList());
                }
            }
            catch (Exception e)
            {
                SourceLogger.TraceEvent(TraceEventType.Error, 0, "Input failed with {0}", e);
            }
        }
    }
}
