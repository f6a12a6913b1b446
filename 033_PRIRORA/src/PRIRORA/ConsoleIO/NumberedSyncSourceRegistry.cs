#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Platform.Composition;

#endregion // Using Directives


namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Service that builds a mapping of sync source availability publishers to names.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "All event handlers should be removed by then.")]
    [Export(typeof(IServerBootstrapComponent))]
    public sealed class NumberedSyncSourceRegistry : ServerBootstrapComponent
    {
        /// <summary>
        /// Main instance that is populated during bootstrap on the main thread and then read by the BulkIO thread.
        /// </summary>
        private static NumberedSyncSourceRegistry instance;

        /// <summary>
        /// Event that is fired once the instance has been initialised.
        /// </summary>
        private static EventHandler instanceReady;

        /// <summary>
        /// Lock used when modifying <see cref="availabilityBySyncSource"/>.
        /// This is the only mutable data member.
        /// </summary>
        private readonly object availabilityBySyncSourceLock = new object();

        /// <summary>
        /// Dictionary of availability publishers indexed by sync source.
        /// </summary>
        private readonly Dictionary<SyncSource, IProvidesResourceAvailability<int>>
            availabilityBySyncSource = new Dictionary<SyncSource, IProvidesResourceAvailability<int>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberedSyncSourceRegistry"/> class.
        /// </summary>
        /// <param name="availabilityPublishers">Providers of sync source availability.</param>
        [ImportingConstructor]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Legacy constructor.")]
        private NumberedSyncSourceRegistry(
            [ImportMany] IEnumerable<IProvidesSyncSourceAvailability> availabilityPublishers)
        {
            // Published before the publishers are attached, so a handler or reader that runs
            // during construction sees the instance while the dictionary is still being filled.
            Instance = this;

            // Attach each publisher to its sync source:
            foreach (IProvidesSyncSourceAvailability publisher in availabilityPublishers)
            {
                // A second publisher for the same sync source throws here and aborts construction,
                // leaving Instance set to a partly populated registry.
                AttachPublisher(publisher.SyncSource, publisher.ResourceAvailability);
            }

            // Notify consumers that the instance is ready.
            OnInstanceReady();
        }

        /// <summary>
        /// Gets the registry instance.
        /// </summary>
        public static NumberedSyncSourceRegistry Instance {
            get {
                return instance;
            }

            private set {
                instance = value;
            }

        }

        /// <summary>
        /// Event that is fired once the instance has been initialised.
        /// </summary>
        public static event EventHandler InstanceReady {
            add {
                instanceReady += value;
            }

            remove {
                instanceReady -= value;
            }
        }

        /// <summary>
        /// Notifies consumers that the instance is ready.
        /// </summary>
        private static void OnInstanceReady()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler handler = instanceReady;
            if (handler != null) {
                // The sender is the static instance, so handlers can read it without capturing it
                // beforehand. Handlers that subscribe after construction are never called, so late
                // consumers should check Instance first.
                handler(Instance, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attaches a sync source publisher to an identifier.
        /// </summary>
        /// <param name="syncSource">The sync source.</param>
        /// <param name="availabilityPublisher">The availability publisher.</param>
        /// <exception cref="ArgumentException">A sync source availability publisher has already been registered against the requested sync source.</exception>
        private void AttachPublisher(SyncSource syncSource, IProvidesResourceAvailability<int> availabilityPublisher)
        {
            // The lock is taken even though attachment happens only during construction, so every
            // access to the dictionary uses the same lock.
            lock (availabilityBySyncSourceLock) {
                if (availabilityBySyncSource.ContainsKey(syncSource)) {
                    throw new ArgumentException(
                        "A sync source availability publisher has already been registered against "
                        + syncSource,
                        "syncSource");
                }

                availabilityBySyncSource[syncSource] = availabilityPublisher;
            }
        }

        /// <summary>
        /// Provides an availability publisher, given a sync source.
        /// </summary>
        /// <param name="syncSource">The sync source.</param>
        /// <returns>The availability publisher if one has been registered, null if one has not.</returns>
        [CanBeNull]
        public IProvidesResourceAvailability<int> GetNumberedSyncSourceAvailabilityPublisher(
            SyncSource syncSource)
        {
            lock (availabilityBySyncSourceLock) {
                // The check and the read happen under one lock, so the entry cannot be removed
                // between them. A missing source gives null, not an exception.
                return availabilityBySyncSource.ContainsKey(syncSource)
                           ? availabilityBySyncSource[syncSource]
                           : null;
            }
        }
    }
}
