/*
 * Resolves a conflict at one index of a PaneTable host in one of two ways. AttachContext accepts
 * the conflicting entry and CloseConfig rejects it, while DisconnectServer chooses between them
 * from an Action value and wraps the work in start and stop trace events. To accept, the code
 * takes the conflicting entry from host.Exit, then removes and disposes whatever
 * host.UnregisterProcess holds at the same index, and then passes the conflicting entry to
 * host.UnregisterProcess.FindDockingPane. Every public member checks the disposed flag first, so
 * after Dispose each call throws ObjectDisposedException. Each instance's sequential id is used as
 * the event id in its trace calls.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.IODevice.Conflict;
using PRIRORA.Severity;
using Action = PRIRORA.NetworkTypes.IODevice.Conflict.Action;

namespace PRIRORA.IODevice
{
    public class BitmapInvoker : IDisposable
    {
        /// <summary>
        /// All instances share this one trace source; each call passes the instance id as its event
        /// id.
        /// </summary>
        public static SeverityTraceSource childHandler = new SeverityTraceSource( "IODevice.ConflictResolver", true );

        #region Dispose
        /// <summary>
        /// Calls DisableNode(false), which changes nothing, so the finalizer neither marks the
        /// object disposed nor clears the host.
        /// </summary>
        ~BitmapInvoker()
        {
            DisableNode(false);
        }

        public void Dispose()
        {
            DisableNode(true);
            // Once Dispose has run the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        private void DisableNode(bool disposing)
        {
            // Only an explicit Dispose sets the flag and drops the host reference; a second
            // Dispose finds the flag set and does nothing.
            if (disposing && !this.disposed)
            {
                this.disposed = true;
                this.host = null;
            }
        }
        #endregion

        public BitmapInvoker(PaneTable host, int index)
        {
            // Ids start at 1 and grow by one for each instance in the process; the static counter
            // is never reset.
            this.id = nextId++;
            this.host = host;
            this.index = index;
        }

        #region Members
        /// <summary>
        /// Declared volatile, so ChangeMethod reads the latest value written by Dispose rather than
        /// a cached one.
        /// </summary>
        private volatile bool disposed;
        private PaneTable host;
        private readonly int index;
        private readonly int id;

        private static int nextId = 1;
        #endregion

        #region Properties
        public int AttachAssistant
        {
            get { return this.id; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Action.RemoveOld maps to AttachContext and Action.IgnoreNew maps to CloseConfig; any
        /// other action returns Status.Failure without touching the host. The stop trace sits in
        /// finally, so it is written even when a branch throws.
        /// </summary>
        public Status DisconnectServer(Action action)
        {
            ChangeMethod();

            childHandler.TraceEvent(TraceEventType.Start, this.AttachAssistant,
                "{0} ResolveConflict({1})", this, action);
            try
            {
                switch (action)
                {
                    case Action.RemoveOld:
                        return this.AttachContext();
                    case Action.IgnoreNew:
                        return this.CloseConfig();
                    default:
                        return Status.Failure;
                }
            }
            finally
            {
                childHandler.TraceEvent(TraceEventType.Stop, this.AttachAssistant,
                    "{0} ResolveConflict({1})", this, action);
            }
        }

        public Status AttachContext()
        {
            ChangeMethod();

            // A null result is treated as no conflict and returns Status.None before
            // host.UnregisterProcess is touched.
            var conflicting = this.host.Exit.DisableNode(this.index);
            if (conflicting == null)
            {
                childHandler.TraceEvent(TraceEventType.Information, this.AttachAssistant,
                    "{0} AcceptConflictingDevice(): no conflict", this);
                return Status.None;
            }

            // The entry already held at this index must be removed before the conflicting one is
            // processed. If CleanTextFile does not return TemplateInvoker.idInstance, the method
            // returns Failure at once.
            var hosted = this.host.UnregisterProcess.DisableNode(this.index);
            if (hosted != null)
            {
                if (this.host.UnregisterProcess.CleanTextFile(hosted, DeviceLoader.RegistryFactory.childHandler) != DeviceLoader.TemplateInvoker.idInstance)
                {
                    childHandler.TraceEvent(TraceEventType.Warning, this.AttachAssistant,
                        "{0} AcceptConflictingDevice(): could not remove hosted device \"{1}\" ", this, hosted);
                    return Status.Failure;
                }

                childHandler.TraceEvent(TraceEventType.Verbose, this.AttachAssistant,
                    "{0} AcceptConflictingDevice(): removed hosted device \"{1}\" ", this, hosted);
                // Disposed only after its removal succeeded.
                hosted.Dispose();
            }

            // The CleanTextFile result on host.Exit decides the outcome. childHandler returns
            // None, sessionPosition and idInstance both go on to FindDockingPane, and any other
            // value falls out of the switch into the ArgumentOutOfRangeException.
            switch (this.host.Exit.CleanTextFile(conflicting, DeviceLoader.RegistryFactory.sessionPosition))
            {
                case DeviceLoader.TemplateInvoker.childHandler:
                    childHandler.TraceEvent(TraceEventType.Information, this.AttachAssistant,
                    "{0} AcceptConflictingDevice(): no conflict", this);
                    return Status.None;
                case DeviceLoader.TemplateInvoker.sessionPosition:
                case DeviceLoader.TemplateInvoker.idInstance:
                    // On false the conflicting entry is disposed before Failure is returned; on
                    // true it is left undisposed and Success follows.
                    if (!this.host.UnregisterProcess.FindDockingPane(conflicting))
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, this.AttachAssistant,
                            "{0} failed to accept conflicting device \"{1}\"", this, conflicting);
                        conflicting.Dispose();

                        return Status.Failure;
                    }
                    else
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, this.AttachAssistant,
                            "{0} accepted conflicting device \"{1}\"", this, conflicting);
                    }

                    return Status.Success;
            }
            throw new ArgumentOutOfRangeException();
        }

        public Status CloseConfig()
        {
            ChangeMethod();

            TeltanexToken removalCandidate;
            // The return value picks the case and removalCandidate receives the entry for this
            // index. childHandler gives None, and sessionPosition gives Failure without disposing
            // the candidate. idInstance disposes the candidate and gives Success, and any other
            // value throws.
            switch (this.host.Exit.UnregisterProcess(this.index, out removalCandidate, DeviceLoader.RegistryFactory.sessionPosition))
            {
                case DeviceLoader.TemplateInvoker.childHandler:
                    return Status.None;
                case DeviceLoader.TemplateInvoker.sessionPosition:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, this.AttachAssistant,
                        "{0} could not reject conflicting device \"{1}\": action inhibited", this, removalCandidate);
                    return Status.Failure;
                case DeviceLoader.TemplateInvoker.idInstance:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, this.AttachAssistant,
                        "{0} rejected conflicting device \"{1}\"", this, removalCandidate);
                    removalCandidate.Dispose();
                    return Status.Success;
            }
            throw new ArgumentOutOfRangeException();
        }

        public override string ToString()
        {
            // Because of this check, formatting a disposed instance also throws.
            ChangeMethod();

            // For id 3 and index 2 this yields "ConflictResolver [3] @ " followed by the host's
            // own ToString text and ".2".
            return String.Format("ConflictResolver [{0}] @ {1}.{2}", this.AttachAssistant, this.host, this.index);
        }
        #endregion

        #region Validation

        [DebuggerStepThrough]
        private void ChangeMethod()
        {
            // The precondition for every public member: it throws once Dispose(true) has run.
            if (this.disposed) throw new ObjectDisposedException(typeof(BitmapInvoker).ToString());
        }
        #endregion
    }
}
