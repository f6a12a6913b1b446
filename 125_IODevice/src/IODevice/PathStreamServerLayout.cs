/*
 * Resolves a device conflict in one slot of a registry by either accepting or rejecting the newly
 * detected device. QuoteReference sends an Action to UncheckMethod (accept) or GenerateDockingPane
 * (reject) and traces start and stop around the call; any other action returns ActionInhibited.
 * Accepting removes and disposes the device hosted in AttachNode, then calls CleanAddin on
 * InsertSymbol for the new device and SortReference to hand it to AttachNode. Rejecting calls
 * InsertSymbol.AttachNode and disposes the device on success. Each instance gets a sequential id,
 * used as the trace event id.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes.IODevice.Conflict;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public class PathStreamServerLayout : System.IDisposable
    {
        /// <summary>
        /// Shared across instances; the first instance gets id 1 and each later one the next value,
        /// because of the post-increment.
        /// </summary>
        static int m_nextCoreId = 1;

        /// <summary>
        /// One static trace source shared by all instances; the id passed with each event tells the
        /// instances apart.
        /// </summary>
        public static SeverityTraceSource nextPropStore = new SeverityTraceSource("IODevice.ConflictResolver", true);

        readonly int m_coreId;

        readonly int m_slot;

        /// <summary>
        /// volatile, so a Dispose on one thread is seen by ThrowIfDisposed on another.
        /// </summary>
        volatile bool m_disposed;

        RegistryScopeServerLayout m_registry;

        public PathStreamServerLayout(RegistryScopeServerLayout registry, int slot)
        {
            m_coreId = m_nextCoreId++;
            m_registry = registry;
            m_slot = slot;
        }

        public int DisconnectAspect
        {
            get
            {
                return m_coreId;
            }
        }

        public Status QuoteReference(Action action)
        {
            // Checked before tracing, because the trace message formats this through ToString,
            // which also throws after disposal.
            ThrowIfDisposed();
            nextPropStore.TraceEvent(TraceEventType.Start, m_coreId, "{0} ResolveConflict({1})", this, action);

            try
            {
                switch (action)
                {
                    case Action.AcceptConflictingDevice:
                        return UncheckMethod();
                    case Action.RejectConflictingDevice:
                        return GenerateDockingPane();
                    default:
                        // Any other Action value is refused rather than thrown on.
                        return Status.ActionInhibited;
                }
            }
            finally
            {
                // Runs in a finally, so every Start trace has a matching Stop even when a handler
                // throws.
                nextPropStore.TraceEvent(TraceEventType.Stop, m_coreId, "{0} ResolveConflict({1})", this, action);
            }
        }

        public Status UncheckMethod()
        {
            ThrowIfDisposed();

            // A null result means no new device is pending in this slot, so nothing changes.
            var newDevice = m_registry.InsertSymbol.DisableWindow(m_slot);

            if (newDevice == null)
            {
                nextPropStore.TraceEvent(TraceEventType.Information, m_coreId, "{0} AcceptConflictingDevice(): no conflict", this);
                return Status.NoConflict;
            }

            var hostedDevice = m_registry.AttachNode.DisableWindow(m_slot);

            // A device already hosted in the slot must go first; if its removal does not return
            // activeManager, the new device is left untouched and the action is inhibited.
            if (hostedDevice != null)
            {
                if (m_registry.AttachNode.CleanAddin(hostedDevice, AddinSerializerServerLayout.PartitionConverterServerLayout.nextPropStore) != AddinSerializerServerLayout.GroupProviderServerLayout.activeManager)
                {
                    nextPropStore.TraceEvent(TraceEventType.Warning, m_coreId, "{0} AcceptConflictingDevice(): could not remove hosted device \"{1}\" ", this, hostedDevice);
                    return Status.ActionInhibited;
                }

                nextPropStore.TraceEvent(TraceEventType.Verbose, m_coreId, "{0} AcceptConflictingDevice(): removed hosted device \"{1}\" ", this, hostedDevice);
                // Disposed only after a successful removal, so a device still held by AttachNode
                // is never disposed here.
                hostedDevice.Dispose();
            }

            // nextPropStore is reported as no conflict, syncObjectCache and activeManager both go
            // on to SortReference, and any other value throws ArgumentOutOfRangeException.
            switch (m_registry.InsertSymbol.CleanAddin(newDevice, AddinSerializerServerLayout.PartitionConverterServerLayout.syncObjectCache))
            {
                case AddinSerializerServerLayout.GroupProviderServerLayout.nextPropStore:
                    nextPropStore.TraceEvent(TraceEventType.Information, m_coreId, "{0} AcceptConflictingDevice(): no conflict", this);
                    return Status.NoConflict;
                case AddinSerializerServerLayout.GroupProviderServerLayout.syncObjectCache:
                case AddinSerializerServerLayout.GroupProviderServerLayout.activeManager:
                    // On failure the new device is disposed; the previously hosted device has
                    // already been removed and disposed above.
                    if (!m_registry.AttachNode.SortReference(newDevice))
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, m_coreId, "{0} failed to accept conflicting device \"{1}\"", this, newDevice);
                        newDevice.Dispose();
                        return Status.ActionInhibited;
                    }

                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, m_coreId, "{0} accepted conflicting device \"{1}\"", this, newDevice);
                    return Status.ConflictResolved;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public Status GenerateDockingPane()
        {
            ThrowIfDisposed();
            DeviceOptionsServerLayout newDevice;

            // A nextPropStore result means no conflict. newDevice is logged in the other two cases
            // and disposed only when activeManager reports the rejection done.
            switch (m_registry.InsertSymbol.AttachNode(m_slot, out newDevice, AddinSerializerServerLayout.PartitionConverterServerLayout.syncObjectCache))
            {
                case AddinSerializerServerLayout.GroupProviderServerLayout.nextPropStore:
                    return Status.NoConflict;
                case AddinSerializerServerLayout.GroupProviderServerLayout.syncObjectCache:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, m_coreId, "{0} could not reject conflicting device \"{1}\": action inhibited", this, newDevice);
                    return Status.ActionInhibited;
                case AddinSerializerServerLayout.GroupProviderServerLayout.activeManager:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, m_coreId, "{0} rejected conflicting device \"{1}\"", this, newDevice);
                    newDevice.Dispose();
                    return Status.ConflictResolved;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }


        public override string ToString()
        {
            // Throws after disposal, since m_registry has been cleared by then.
            ThrowIfDisposed();
            // Example: the instance with id 4 in slot 2 formats as "ConflictResolver [4] @ "
            // followed by the registry's own ToString and ".2".
            return string.Format("ConflictResolver [{0}] @ {1}.{2}", m_coreId, m_registry, m_slot);
        }

        ~PathStreamServerLayout()
        {
            // Does nothing in effect, because Dispose(bool) acts only when disposing is true.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The m_disposed check makes repeated Dispose calls do nothing; clearing m_registry
            // drops the reference to the registry.
            if (disposing && !m_disposed)
            {
                m_disposed = true;
                m_registry = null;
            }
        }
        
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this guard.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                // The message names the type rather than the instance, because ToString itself
                // throws once disposed.
                throw new System.ObjectDisposedException(typeof(PathStreamServerLayout).ToString());
            }
        }
    }
}
