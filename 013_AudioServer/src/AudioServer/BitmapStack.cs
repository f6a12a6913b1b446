/*
 * Main-category source for external section 1 or 2, whose output slot is looked up on the shared
 * VectorType by section number and leg. The constructor subscribes to that section's slot-change
 * event on the VectorType. Each event is queued onto a chain of background tasks, so handlers run
 * one after another in arrival order, off the raising thread. Each handler traces any exception
 * instead of letting it escape.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.DspIO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class BitmapStack : EmulatorHelper
    {
        private readonly int namesCache;
        private readonly VectorType parentManager;
        /// <summary>
        /// Tail of the chain of slot-change handlers; null until the first event arrives.
        /// </summary>
        private Task childColor;
        private readonly String uriHandle;

        public BitmapStack(int queryHeader, VectorType currentKeywords) : base(MonitorSectionFormatCategory.Main)
        {
            uriHandle = "Ext " + queryHeader + " - Current Active Input";
            namesCache = queryHeader;
            parentManager = currentKeywords;
            // Numbers other than 1 or 2 only assert, and the source is then subscribed to no
            // event.
            if (queryHeader == 1)
            {
                currentKeywords.fontCountAndcurrentKeywords += QuoteQueue;
            } else {
                if (queryHeader == 2)
                {
                    currentKeywords.lockSetAndcurrentKeywords += QuoteQueue;
                } else {
                    PriroraAssert.Assert(false, "MonitorSectionActiveExternalInputSource given invalid ext section number " + queryHeader);
                }
            }
        }

        public override Boolean GetDspOutputSlot(out Int32 outputSlot, Int32 leg)
        {
            return parentManager.JoinLine(namesCache, leg, out outputSlot);
        }

        private static readonly SeverityTraceSource rootFont = new SeverityTraceSource("MonitorSectionActiveExternalInputSource");

        public override String RouteName
        {
            get
            {
                return uriHandle;
            }
        }

        private void QuoteQueue(Object queryHeader, DspSlotEventArgs currentKeywords)
        {
            // The first event starts a task with Task.Run; each later one is appended with
            // ContinueWith, which runs after the previous task ends whether or not it faulted, so
            // each handler waits for the one queued before it.
            if (childColor == null)
            {
                childColor = Task.Run((Action)(() =>
                {
                    UncheckActivity(currentKeywords);
                }));
            } else {
                childColor = childColor.ContinueWith((queryHeader1) =>
                {
                    UncheckActivity(currentKeywords);
                });
            }
        }

        /// <summary>
        /// Do Monitor Section Source Input removal
        /// </summary>
        /// <param name="queryHeader">Event argument</param>
        private void UncheckActivity(DspSlotEventArgs queryHeader)
        {
            // The debug thread name is set for the work and cleared in finally, even when
            // DeleteAssistant throws; exceptions are traced as errors rather than faulting the
            // task.
            try
            {
                ThreadManager.AddAndSetDebugName("MonitorSectionActiveExternalInputSource.OutputSlotChangedTask");
                DeleteAssistant(queryHeader);
            }
            catch (Exception e)
            {
                rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "MonitorSectionActiveExternalInputSource.OutputSlotChangedTask: Got exception: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
