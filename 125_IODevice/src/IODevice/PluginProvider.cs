/*
 * Resolves a device conflict for one slot number in a TreeNodeDictionary, either by accepting or
 * by rejecting the conflicting device. ExitXmlFile traces a start and a stop around dispatching
 * the action to SearchComponent or UncheckRegistry. Any other action returns activeFont. Accepting
 * finds the conflicting device in ExtractTextFile and any hosted device in QuoteStub, removes and
 * disposes the hosted one, then hands the conflicting one to QuoteStub.ReplaceToolbar. Rejecting
 * goes through ClearPlugin and disposes the device on success. Each instance takes a sequence
 * number that serves as its trace id, and after disposal its methods throw.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public class PluginProvider : IDisposable
    {
        /// <summary>
        /// Shared by every instance. Each event is tagged with the instance's sequence number as
        /// its id.
        /// </summary>
        public static SeverityTraceSource queryID =
            new SeverityTraceSource("IODevice.ConflictResolver", true);

        /// <summary>
        /// Next sequence number to hand out, starting at 1, so the first instance gets 1 and the
        /// second gets 2.
        /// </summary>
        static int activeFont = 1;
        readonly int uriHandle;

        readonly int pathCache;
        TreeNodeDictionary sessionCache;
        /// <summary>
        /// Disposed flag. It is volatile so that a check on another thread sees the update from
        /// Dispose without taking a lock.
        /// </summary>
        volatile bool uriCache;

        public PluginProvider(TreeNodeDictionary queryID, int activeFont)
        {
            pathCache = PluginProvider.activeFont++;
            sessionCache = queryID;
            uriHandle = activeFont;
        }

        [DebuggerStepThrough]
        void SaveStub()
        {
            // Called at the start of every public method, including ToString, so any such call
            // after Dispose throws ObjectDisposedException.
            if (uriCache) throw new ObjectDisposedException(typeof(PluginProvider).ToString());
        }

        public int UncheckAction
        {
            get { return pathCache; }
        }

        public Conflict.Status ExitXmlFile(Conflict.Action queryID)
        {
            SaveStub();
            // The Start and Stop events share the sequence number as their id, and the finally
            // block pairs them even when a branch throws.
            PluginProvider.queryID.TraceEvent(TraceEventType.Start, UncheckAction,
                               "{0} ResolveConflict({1})", this, queryID);
            try
            {
                switch (queryID)
                {
                    case Conflict.Action.ResolveConflict:
                        return SearchComponent();
                    case Conflict.Action.AttachCompleted:
                        return UncheckRegistry();
                    default:
                        // Any action other than the two handled ones returns the same status that
                        // the failure paths below return.
                        return Conflict.Status.activeFont;
                }
            }
            finally
            {
                PluginProvider.queryID.TraceEvent(TraceEventType.Stop, UncheckAction,
                                   "{0} ResolveConflict({1})", this, queryID);
            }
        }

        public Conflict.Status SearchComponent()
        {
            SaveStub();
            // Looks up the device at this resolver's slot number among the conflicting devices.
            // Null means there is nothing to resolve.
            ResourceType conflicting = sessionCache.ExtractTextFile.ShowDevice(uriHandle);
            if (conflicting == null)
            {
                queryID.TraceEvent(TraceEventType.Information, UncheckAction,
                                    "{0} AcceptConflictingDevice(): no conflict", this);
                return Conflict.Status.queryID;
            }
            ResourceType hosted = sessionCache.QuoteStub.ShowDevice(uriHandle);
            if (hosted != null)
            {
                // Only the sessionCache result lets the hosted device go on to disposal. Any other
                // result returns activeFont at once, with the conflicting device untouched.
                if (sessionCache.QuoteStub.SortVector(hosted, WindowTable.ActivityCollection.queryID) !=
                    WindowTable.ReferenceContext.sessionCache)
                {
                    queryID.TraceEvent(TraceEventType.Warning, UncheckAction,
                                        "{0} AcceptConflictingDevice(): could not remove hosted device \"{1}\" ",
                                        this, hosted);
                    return Conflict.Status.activeFont;
                }
                queryID.TraceEvent(TraceEventType.Verbose, UncheckAction,
                                    "{0} AcceptConflictingDevice(): removed hosted device \"{1}\" ",
                                    this, hosted);
                // Disposed only after the call above succeeded, so a device that could not be
                // removed is never disposed here.
                hosted.Dispose();
            }

            // A no-conflict result here still leaves any hosted device that was removed and
            // disposed above in that state. The default label sits between the cases, but C#
            // matches by value, so its position changes nothing.
            switch (sessionCache.ExtractTextFile.SortVector(conflicting, WindowTable.ActivityCollection.activeFont))
            {
                case WindowTable.ReferenceContext.queryID:
                    queryID.TraceEvent(TraceEventType.Information, UncheckAction,
                                        "{0} AcceptConflictingDevice(): no conflict", this);
                    return Conflict.Status.queryID;
                default:
                    throw new ArgumentOutOfRangeException();
                case WindowTable.ReferenceContext.activeFont:
                case WindowTable.ReferenceContext.sessionCache:
                    // If ReplaceToolbar returns false, the conflicting device is disposed and
                    // activeFont is returned. On success the device stays alive and sessionCache
                    // is returned.
                    if (!sessionCache.QuoteStub.ReplaceToolbar(conflicting))
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, UncheckAction,
                                                            "{0} failed to accept conflicting device \"{1}\"",
                                                            this, conflicting);
                        conflicting.Dispose();
                        return Conflict.Status.activeFont;
                    }
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, UncheckAction,
                                                        "{0} accepted conflicting device \"{1}\"",
                                                        this, conflicting);
                    return Conflict.Status.sessionCache;
            }
        }

        public Conflict.Status UncheckRegistry()
        {
            SaveStub();
            ResourceType conflicting;
            // ClearPlugin reports the outcome and hands back the device through the out parameter.
            // Only the sessionCache outcome disposes that device.
            switch (sessionCache.ExtractTextFile.ClearPlugin(uriHandle, out conflicting, WindowTable.ActivityCollection.activeFont))
            {
                case WindowTable.ReferenceContext.queryID:
                    return Conflict.Status.queryID;
                case WindowTable.ReferenceContext.activeFont:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, UncheckAction,
                                                        "{0} could not reject conflicting device \"{1}\": action inhibited",
                                                        this, conflicting);
                    return Conflict.Status.activeFont;
                default:
                    throw new ArgumentOutOfRangeException();
                case WindowTable.ReferenceContext.sessionCache:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, UncheckAction,
                                                        "{0} rejected conflicting device \"{1}\"",
                                                        this, conflicting);
                    conflicting.Dispose();
                    return Conflict.Status.sessionCache;
            }
        }

        public override string ToString()
        {
            SaveStub();
            // Shows the sequence number, the container's own text and the slot number.
            return String.Format("ConflictResolver [{0}] @ {1}.{2}", UncheckAction, sessionCache,
                                 uriHandle);
        }

        ~PluginProvider()
        {
            ShowDevice(false);
        }

        public void Dispose()
        {
            ShowDevice(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose changes state; the finalizer passes false and does nothing. A
        /// second Dispose is ignored because of the flag check.
        /// </summary>
        void ShowDevice(bool queryID)
        {
            if (queryID && !uriCache)
            {
                uriCache = true;
                // Only the reference is dropped; the container itself is not disposed here.
                sessionCache = null;
            }
        }
    }
}
