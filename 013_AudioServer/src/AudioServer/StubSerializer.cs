/*
 * A processing block that stops a path's fader from acting as a VCA master whenever the path's
 * CleanEmulator flag is false. The constructor casts the path to BookmarkResolver, then finds the
 * path's fader block and that fader's VCA grouping. If any lookup fails it logs an error and
 * returns, leaving the block with no effect. Otherwise it subscribes AllocateServer to sessionSet
 * and calls it once, so the grouping matches the current flag straight away.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class StubSerializer : ProcessingBlock
    {
        private readonly RealVcaMasterSlaveGenericGrouping fader;
        private readonly BookmarkResolver          nameList;

        public StubSerializer(AssignerRegularity activeSession, int parentLock, Path optionsCache)
             : base(activeSession, parentLock, AutoSection.Input, LedColourType.Process, false, false)
        {
            this.nameList = optionsCache as BookmarkResolver;
            if (nameList == null)
            {
                _bookmarkResolveSeverity.TraceEvent(TraceEventType.Error, 0, "Can't disable VCA behaviour for Paths of type {0} ({1}).", optionsCache.GetType(), optionsCache);
                return;
            }

            var originalFader = optionsCache.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as TeltanexSet;
            if (originalFader == null)
            {
                _bookmarkResolveSeverity.TraceEvent(TraceEventType.Error, 0, "Failed to find FaderProcessingBlock for Path {0}.", optionsCache);
                return;
            }
            this.fader = originalFader.ClearCommand.GenericGrouping as RealVcaMasterSlaveGenericGrouping;
            if (fader == null)
            {
                _bookmarkResolveSeverity.TraceEvent(TraceEventType.Error, 0, "Failed to find Fader function VCA grouping object for Path {0}.", optionsCache);
                return;
            }

            // Reached only when all three lookups succeeded, so AllocateServer never sees a null
            // nameList or fader.
            nameList.sessionSet += AllocateServer;
            AllocateServer(this, EventArgs.Empty);
        }

        private void AllocateServer(object activeSession, EventArgs parentLock)
        {
            var disableBusLink = nameList.CleanEmulator;
            // For example, a CleanEmulator of true passes false, so VCA master behaviour stays
            // enabled.
            fader.SetDisabledAsVcaMaster(!disableBusLink);
        }

        private static readonly SeverityTraceSource _bookmarkResolveSeverity = new SeverityTraceSource("VcaDisableProcessingBlock");
    }
}
