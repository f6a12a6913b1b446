namespace PRIRORA.ViewModel.Versioning
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using PRIRORA.Severity;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Linq;
    using System.Threading;
    using System.Diagnostics;

    /// <summary>
    /// Provides a view model for a VersionList assign.
    /// </summary>
    public class VersionListAssignerControlViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly SeverityTraceSource logger = SeverityTraceSource.RebuildNode<VersionListAssignerControlViewModel>(true);

        /// <summary>
        /// backing field for the <see cref="Versions"/> property.
        /// </summary>
        private ReadOnlyCollection<VersionData> versions;

        /// <summary>
        /// Event raising implementation for <see cref="ReceivedVersions"/>.
        /// </summary>
        private EventHandler<VersionListValueEventArgs> receivedVersions;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionListAssignerControlViewModel"/> class.
        /// </summary>
        public VersionListAssignerControlViewModel()
        {
        }

        /// <summary>
        /// Gets the Versions from the terminal, or sends new versions to it.
        /// </summary>
        public ReadOnlyCollection<VersionData> Versions
        {
            // Returns only the list last received from the terminal; a value passed to the setter
            // is never stored here.
            get
            {
                return this.versions;
            }

            // Setting does not change the getter's result until the terminal answers and
            // HandleDisplay stores its reply.
            set
            {
                // Throws if value is null, because PublishQueue calls ToArray on it.
                this.PublishQueue(value);
            }
        }

        /// <summary>
        /// Event to raise when the versions are retrieved from virtual terminal.
        /// </summary>
        public event EventHandler<VersionListValueEventArgs> ReceivedVersions
        {
            add
            {
                EventHandler<VersionListValueEventArgs> localValue;
                // Lock-free subscribe: combine against a snapshot and retry until no other thread
                // replaced the field in between.
                EventHandler<VersionListValueEventArgs> snapshot = this.receivedVersions;
                do
                {
                    localValue = snapshot;
                    var combinedValue = (EventHandler<VersionListValueEventArgs>)Delegate.Combine(
                                                      localValue,
                                                      value);
                    // CompareExchange writes only if the field still holds localValue, and returns
                    // what it held, so a mismatch means a concurrent change and another loop.
                    snapshot = Interlocked.CompareExchange(
                                           ref this.receivedVersions,
                                           combinedValue,
                                           localValue);
                }
                while (snapshot != localValue);
            }

            remove
            {
                EventHandler<VersionListValueEventArgs> localValue;
                // Same retry loop as add, so a concurrent add or remove is never lost.
                EventHandler<VersionListValueEventArgs> snapshot = this.receivedVersions;
                do
                {
                    localValue = snapshot;
                    // Removing a handler that is not subscribed leaves the list unchanged and the
                    // loop ends after one pass.
                    var combinedValue = (EventHandler<VersionListValueEventArgs>)Delegate.Remove(
                                                      localValue,
                                                      value);
                    snapshot = Interlocked.CompareExchange(
                                           ref this.receivedVersions,
                                           combinedValue,
                                           localValue);
                }
                while (snapshot != localValue);
            }
        }

        /// <summary>
        /// Raises the <see cref="ReceivedVersions"/> event.
        /// </summary>
        /// <param name="args">The arguments to pass to the event.</param>
        protected virtual void OnReceivedVersions(VersionListValueEventArgs args)
        {
            // Copy to a local first so a handler removed on another thread between the null check
            // and the call cannot make the call hit null.
            EventHandler<VersionListValueEventArgs> @event = this.receivedVersions;
            if (@event == null)
            {
                return;
            }

            @event(this, args);
        }

        /// <summary>
        /// Receives version data and assigns it to versions property,
        /// and then calls OnReceivedVersions event.
        /// </summary>
        /// <param name="args">Version data</param>
        /// <returns>True on success</returns>
        private bool ProcessReceiveVersions(VersionListValueEventArgs args)
        {
            // Copies args.Versions into a new wrapper, so Versions sees only this reply.
            this.versions = new ReadOnlyCollection<VersionData>(args.Versions);
            // Runs before listeners are told, so bindings see the new Versions when the event
            // fires.
            this.OnPropertyChanged("Versions");
            this.OnReceivedVersions(args);
            // Always returns true, so the error trace in HandleDisplay is never written from this
            // path.
            return true;
        }

        /// <summary>
        /// Sends the list of versions to virtual terminal.
        /// </summary>
        /// <param name="versions">Versions data</param>
        private void PublishQueue(IEnumerable<VersionData> versions)
        {
            // ToArray takes a snapshot, so later changes to the caller's sequence do not alter
            // what is sent.
            this.EventAssignerControl.Send(new VersionListValueEventArgs(versions.ToArray()));
        }

        /// <summary>
        /// Handles display given an event args
        /// </summary>
        /// <param name="valueEventArgs">data to be sent</param>
        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // Any other ValueEventArgs type is rejected with ArgumentException rather than
            // ignored.
            var versionListValueEventArgs = valueEventArgs as VersionListValueEventArgs;
            if (versionListValueEventArgs == null)
            {
                throw new ArgumentException("Invalid event args", "valueEventArgs");
            }

            if (this.ProcessReceiveVersions(versionListValueEventArgs) == false)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Failed to process versions received from server");
            }
        }

        /// <summary>
        /// Handles dispose of the object.
        /// </summary>
        /// <param name="disposing">true when disposing</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.versions = null;
                    // Dropping the delegate releases every subscriber so they are not kept alive
                    // by this object.
                    this.receivedVersions = null;
                }
            }
            finally
            {
                // In finally so the base class is always disposed even if clearing fields throws.
                base.Dispose(disposing);
            }
        }
    }
}
