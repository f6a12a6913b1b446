namespace PRIRORA.IODevice
{
    using PRIRORA.NetworkTypes.IODevice;
    using System;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Resolves a conflict between a hosted device and a conflicting duplicate of it.
    /// </summary>
    public class ConflictResolver : IDisposable
    {
        /// <summary>
        /// Identifies the device involved in the conflict.
        /// </summary>
        private readonly int devId;

        /// <summary>
        /// Our identifier.
        /// </summary>
        private readonly int instanceId;

        /// <summary>
        /// Indicates we've been discarded already.
        /// </summary>
        private volatile bool isDisposed;

        /// <summary>
        /// The host of the devices.
        /// </summary>
        private IHostsDevices parentHost;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictResolver"/> class;
        /// </summary>
        /// <param name="devicesHost">
        /// The host holding both the hosted and the conflicting devices.
        /// </param>
        /// <param name="indexOnHost">
        /// Identifies the affected device. The host <see cref="IHostsDevices.ConflictingDevices"/> is the 
        /// repository for the duplicate device. Conversely, <see cref="IHostsDevices.HostedDevices"/> is the
        /// repository for the original device, currently held in place where the duplicate device should be.
        /// </param>
        public ConflictResolver(IHostsDevices devicesHost, int indexOnHost)
        {
            // The counter increments without synchronisation, so ids are unique only when
            // instances are created from one thread at a time. Numbering starts at 1.
            this.instanceId = instanceCount++;

            this.parentHost = devicesHost;
            this.devId = indexOnHost;
        }

        /// <summary>
        /// Trace source for this type
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Trace = new PRIRORA.Severity.SeverityTraceSource(
            "IODevice.ConflictResolver", 
            SourceLevels.Information);

        /// <summary>
        /// Source of the unique instance id
        /// </summary>
        private static int instanceCount = 1;

        /// <summary>
        /// Gets the unique id associated with this object's instance.
        /// </summary>
        public int InstanceId
        {
            get
            {
                return this.instanceId;
            }
        }

        /// <summary>
        /// Accept or reject a conflicting device.
        /// </summary>
        /// <param name="action">The action to perform in order to resolve the conflict.</param>
        /// <returns>The status of conflict resolution following the specified action.</returns>
        public Conflict.Status ResolveConflict(Conflict.Action action)
        {
            // Any operation after Dispose throws ObjectDisposedException instead of dereferencing
            // the cleared host.
            this.EnsureNotDisposed();
            // Formatting this in the trace calls ToString, which also checks disposal.
            Trace.TraceEvent(TraceEventType.Verbose, this.InstanceId, "{0} ResolveConflict({1})", this, action);
            try
            {
                switch (action)
                {
                    case Conflict.Action.Accept:
                        return this.AcceptConflictingDevice();

                    case Conflict.Action.Reject:
                        return this.RejectConflictingDevice();

                    default:
                        // Any action other than Accept or Reject changes nothing and reports
                        // Unstable.
                        return Conflict.Status.HasConflict;
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Verbose, this.InstanceId, "{0} ~ResolveConflict({1})", this, action);
            }
        }

        /// <summary>
        /// Accept a conflicting device.
        /// </summary>
        /// <returns>The status of the conflict resolution.</returns>
        public Conflict.Status AcceptConflictingDevice()
        {
            // Order matters: the duplicate is checked first, then the hosted device is removed,
            // and only then is the duplicate moved into place. Example: with no duplicate at the
            // index, the method returns Empty and leaves the hosted device untouched.
            this.EnsureNotDisposed();

            DeviceDriverBase conflict = this.parentHost.ConflictingDevices.GetDevice(this.devId);
            if (conflict == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose, this.InstanceId, "{0} AcceptConflictingDevice(): no conflict", this);
                return Conflict.Status.NoConflicts;
            }

            // Remove and dispose of the device currently hosted at this index
            DeviceDriverBase pageProvider = this.parentHost.HostedDevices.GetDevice(this.devId);
            if (pageProvider != null)
            {
                // The hosted device is removed with the Try policy, so a removal that fails leaves
                // both devices where they were and reports Unstable.
                if (this.parentHost.HostedDevices.Remove(pageProvider, DeviceCollection.RemovalPolicy.Try) != DeviceCollection.Result.Success)
                {
                    Trace.TraceEvent(
                        TraceEventType.Warning,
                        this.InstanceId,
                        "{0} AcceptConflictingDevice(): could not remove hosted device \"{1}\" ",
                        this,
                        pageProvider);
                    return Conflict.Status.HasConflict;
                }
                else
                {
                    Trace.TraceEvent(
                        TraceEventType.Verbose,
                        this.InstanceId,
                        "{0} AcceptConflictingDevice(): removed hosted device \"{1}\" ",
                        this,
                        pageProvider);
                    // The old device is disposed only after it has left the collection, so no
                    // disposed device ever stays hosted.
                    pageProvider.Dispose();
                }
            }

            // The duplicate is removed with the Force policy. ActionInhibited is not expected
            // here; it asserts in debug builds and is then treated as success.
            switch (this.parentHost.ConflictingDevices.Remove(conflict, DeviceCollection.RemovalPolicy.Force))
            {
                case DeviceCollection.Result.NoDevice:
                    Trace.TraceEvent(
                        TraceEventType.Verbose, this.InstanceId, "{0} AcceptConflictingDevice(): no conflict", this);
                    return Conflict.Status.NoConflicts;

                case DeviceCollection.Result.ActionInhibited:
                    PriroraAssert.Assert(false);
                    goto case DeviceCollection.Result.Success;

                case DeviceCollection.Result.Success:
                    // If the swap-in fails, the slot is left empty and the duplicate is disposed,
                    // since it now belongs to neither collection.
                    if (!this.parentHost.HostedDevices.Add(conflict, false))
                    {
                        Trace.TraceEvent(
                            TraceEventType.Error,
                            this.InstanceId,
                            "{0} failed to accept conflicting device \"{1}\"",
                            this,
                            conflict);
                        conflict.Dispose();
                        return Conflict.Status.HasConflict;
                    }

                    Trace.TraceEvent(
                        TraceEventType.Information,
                        this.InstanceId,
                        "{0} accepted conflicting device \"{1}\"",
                        this,
                        conflict);
                    return Conflict.Status.Resolved;

                default:
                    // Any other result from the collection is treated as an unexpected enum value.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reject a conflicting device.
        /// </summary>
        /// <returns>The status of the conflict resolution.</returns>
        public Conflict.Status RejectConflictingDevice()
        {
            this.EnsureNotDisposed();

            DeviceDriverBase rejected;

            // Force removal takes the duplicate out by index. The hosted device is never touched
            // on this path.
            switch (this.parentHost.ConflictingDevices.RemoveAtIndex(this.devId, out rejected, DeviceCollection.RemovalPolicy.Force))
            {
                case DeviceCollection.Result.NoDevice:
                    return Conflict.Status.NoConflicts;

                case DeviceCollection.Result.ActionInhibited:
                    Trace.TraceEvent(
                        TraceEventType.Information,
                        this.InstanceId,
                        "{0} could not reject conflicting device \"{1}\": action inhibited",
                        this,
                        rejected);
                    return Conflict.Status.HasConflict;

                case DeviceCollection.Result.Success:
                    Trace.TraceEvent(
                        TraceEventType.Information,
                        this.InstanceId,
                        "{0} rejected conflicting device \"{1}\"",
                        this,
                        rejected);
                    // The rejected device is disposed only after removal succeeded.
                    rejected.Dispose();
                    return Conflict.Status.Resolved;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Brief textual description for logging and monitoring purposes.
        /// </summary>
        /// <returns>
        /// A string describing this item's instance and the host and device indexes associated with it.
        /// </returns>
        public override string ToString()
        {
            // Throws once disposed, which also makes any trace call that formats this resolver
            // throw after disposal.
            this.EnsureNotDisposed();

            return string.Format(
                "ConflictResolver [{0}] @ {1}.{2}", this.InstanceId, this.parentHost, this.devId);
        }

        /// <summary>
        /// Free resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Release unmanaged resources, if any, and optionally managed resources with <paramref name="canDisposeOfManagedResources"/> as <see langword="true"/>.
        /// </summary>
        /// <param name="canDisposeOfManagedResources">
        /// <see langword="true"/> to release managed and unmanaged resources; <see langword="false"/> to only release unmanaged
        /// resources.
        /// </param>
        protected virtual void Dispose(bool canDisposeOfManagedResources)
        {
            // Repeated calls do nothing. Only the host reference is released; the resolver does
            // not own the devices.
            if (!this.isDisposed)
            {
                if (canDisposeOfManagedResources)
                {
                    this.parentHost = null;
                }

                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Detect calls with this object in an unuseable state.
        /// </summary>
        [DebuggerStepThrough]
        private void EnsureNotDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(typeof(ConflictResolver).ToString());
            }
        }
    }
}
