/*
 * Base for solo sources that answer SymbolManager queries through a shared ToolboxManager. Each
 * subclass supplies its feed point (JoinMenu), its SolutionInfo targets (ViewPane) and its
 * registration logic. The feed point drives the rest: it picks which processing block SortTextFile
 * asks for an id, and which of the three public notify methods actually forwards to the targets.
 * SaveStub and QuoteDomain both walk ViewPane, but only SaveStub filters items through
 * FormatResource first.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    using System.Diagnostics;

    internal abstract class MethodEventArgs : SymbolManager
    {
        protected readonly ToolboxManager lastTimerAndparentLock;

        internal enum CommandEventArgs
        {
            activeSession,
            parentLock,
            optionsCache,
            managerCollection
        }

        /// <summary>
        /// Backing field for SoloSourceImplemented. Its setter is private, and in this class only
        /// the constructor sets it.
        /// </summary>
        private MethodEventArgs.CommandEventArgs messageLengthAndparentLock;

        /// <summary>
        /// Severity Trace Source for path solo source message tracing.
        /// </summary>
        protected static readonly PRIRORA.Severity.SeverityTraceSource sessionHandle = new PRIRORA.Severity.SeverityTraceSource("PathSoloSource");

        public MethodEventArgs.CommandEventArgs SoloSourceImplemented
        {
            get { return messageLengthAndparentLock; }
            private set { messageLengthAndparentLock = value; }
        }

        /// <summary>
        /// Read anew by each SaveStub and QuoteDomain call rather than cached.
        /// </summary>
        protected abstract IEnumerable<SolutionInfo> ViewPane { get; }

        protected MethodEventArgs(ToolboxManager activeSession, MethodEventArgs.CommandEventArgs parentLock)
        {
            lastTimerAndparentLock = activeSession;
            SoloSourceImplemented = parentLock;
        }

        public abstract bool RegisterCondition(AssignerRegularity activeSession, int parentLock);

        FormatComponent SymbolManager.SaveDrive
        {
            get { return lastTimerAndparentLock.FormatComponent; }
        }

        /// <summary>
        /// Returns an id from the block that matches the current feed point: Send asks the Reverb
        /// block, Return asks RegisterProcess(), and RevSing asks the ReverbGated block. It yields
        /// null when DeletePackage is false, the feed point matches none of these, the block is
        /// missing or not an XmlFileEventArgs, or the out-parameter call reports false.
        /// </summary>
        int? SymbolManager.SortTextFile()
        {
            int? everbId;
            everbId = default(int?);
            MemoryFactory activeSession = lastTimerAndparentLock.SortMenu;
            // The DeletePackage check and the block lookup happen inside one section locked on the
            // object the MemoryFactory hands out.
            lock (activeSession.ReduceTextFile())
            {
                if (activeSession.DeletePackage)
                {
                    PathMainSoloFeedPoint parentLock = JoinMenu();
                    if (parentLock == PathMainSoloFeedPoint.Send)
                    {
                        int lockIDAndparentLock;
                        XmlFileEventArgs optionsCache = activeSession.GetProcessingBlock(ProcessingBlockType.Reverb) as XmlFileEventArgs;
                        if (optionsCache != null && optionsCache.UnregisterReference(out lockIDAndparentLock))
                        {
                            everbId = new int?(lockIDAndparentLock);
                        }
                    }
                    else if (parentLock == PathMainSoloFeedPoint.Return)
                    {
                        int lockIDAndparentLock;
                        if (activeSession.RegisterProcess().RegisterContext(out lockIDAndparentLock))
                        {
                            everbId = new int?(lockIDAndparentLock);
                        }
                    }
                    // This is a separate if rather than an else-if, but the feed point holds only
                    // one value, so at most one branch sets everbId.
                    if (parentLock == PathMainSoloFeedPoint.RevSing)
                    {
                        int lockIDAndparentLock;
                        XmlFileEventArgs optionsCache = activeSession.GetProcessingBlock(ProcessingBlockType.ReverbGated) as XmlFileEventArgs;
                        if (optionsCache != null && optionsCache.UnregisterReference(out lockIDAndparentLock))
                        {
                            everbId = new int?(lockIDAndparentLock);
                        }
                    }
                }
            }
            return everbId;
        }

        IPannerGains SymbolManager.Rebuild()
        {
            // Subclasses can block the result by overriding ResolvePane; the default returns true
            // and the manager's gains pass through.
            if (!ResolvePane())
            {
                return null;
            }
            return lastTimerAndparentLock.Rebuild();
        }

        protected virtual bool ResolvePane()
        {
            return true;
        }

        public abstract PathMainSoloFeedPoint JoinMenu();

        /// <summary>
        /// Only targets whose FormatResource accepts this source get SaveStub; the rest are
        /// skipped.
        /// </summary>
        public void SaveStub()
        {
            foreach (var solutionInfo in ViewPane)
            {
                if (solutionInfo.FormatResource(this))
                {
                    solutionInfo.SaveStub(this, null);
                }
            }
        }

        /// <summary>
        /// Each of the three notify methods forwards only when the feed point matches its own:
        /// Return here, Send in ExitAssistant and RevSing in RemoveDisk. Otherwise it does nothing.
        /// </summary>
        public void DisableDeployment()
        {
            if (JoinMenu() == PathMainSoloFeedPoint.Return)
            {
                QuoteDomain();
            }
        }

        public void ExitAssistant()
        {
            if (JoinMenu() == PathMainSoloFeedPoint.Send)
            {
                QuoteDomain();
            }
        }

        public void RemoveDisk()
        {
            if (JoinMenu() == PathMainSoloFeedPoint.RevSing)
            {
                QuoteDomain();
            }
        }

        /// <summary>
        /// Unlike SaveStub, this calls CopyProcess on every target with no FormatResource filter.
        /// </summary>
        private void QuoteDomain()
        {
            foreach (var solutionInfo in ViewPane)
            {
                solutionInfo.CopyProcess(this, null);
            }
        }

        public abstract bool CloneControl(AssignerRegularity activeSession, int parentLock);

        public abstract void RemoveToolbox();
    }
}
