/*
 * Keeps rehearsal slots' switch state in line with their recorders' rehearse mode. The constructor
 * subscribes to map changes, domain registration changes and recorder attach, detach and order
 * events, then builds a first configuration. Most of these events end in Reconfigure, which tears
 * down the current configuration and builds a new one. Rehearse mode changes skip the rebuild and
 * only resend switch events through ApplyRehearseMode. configurationLock guards only the
 * Configuration reference, while reconfigureLock wraps a whole teardown and rebuild and is always
 * taken before configurationLock.
 */
namespace RehearseMode {
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.Assigner;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Messages;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Keeps the "record return in" controls of rehearsal slots in step with
    /// the rehearse mode of their recorders, rebuilding the configuration
    /// whenever maps, domain registrations or recorders change.
    /// </summary>
    internal sealed class OutlineEventArgsPaneSite {
        /// <summary>
        /// SwitchOn goes to a recorder's slots when its ChangeMethod is true. SwitchOff goes to
        /// them when it is false, and to every slot during teardown.
        /// </summary>
        private const SwitchEventType SwitchOn = (SwitchEventType)4;
        private const SwitchEventType SwitchOff = (SwitchEventType)5;

        private readonly DiskEditorPaneSite mapMonitor;
        private readonly ControlPaneSite services;
        private readonly ReferenceCollectionPaneSite slotController;
        /// <summary>
        /// Null until the first Configure succeeds, and afterwards only ever replaced, never
        /// cleared. It is read and swapped under configurationLock.
        /// </summary>
        private BuilderCollectionPaneSite configuration;
        private readonly object configurationLock = new object();
        /// <summary>
        /// Serialises Reconfigure so one teardown and rebuild completes before the next starts.
        /// </summary>
        private readonly object reconfigureLock = new object();

        /// <summary>
        /// The handlers are subscribed before Configure runs, so an event raised during
        /// construction can already call Reconfigure. An error in Configure is rethrown, so it
        /// fails the constructor.
        /// </summary>
        internal OutlineEventArgsPaneSite(ControlPaneSite services) {
            this.services = services;
            slotController = new ReferenceCollectionPaneSite(services);
            slotController.OrderDisk();

            mapMonitor = new DiskEditorPaneSite(services.RebuildStore);
            mapMonitor.userDataAvailable += OnMapsChanged;

            BookmarkHelperPaneSite registrationMonitor = new BookmarkHelperPaneSite(services.RebuildStore);
            registrationMonitor.idInstance += OnDomainRegistrationChanged;

            DirectoryEventArgsPaneSite.sessionPosition += OnRecorderAttached;
            DirectoryEventArgsPaneSite.idInstance += OnRecorderDetached;
            DirectoryEventArgsPaneSite.containerInstance += OnRecorderOrderChanged;

            Configure();
        }

        public DiskEditorPaneSite AttachAssistant {
            get { return mapMonitor; }
        }

        public BuilderCollectionPaneSite Configuration {
            get { return configuration; }
            private set { configuration = value; }
        }

        private void OnMapsChanged(object sender, SolutionSetPaneSite e) {
            // The check avoids building the recorder-list text when Information tracing is off.
            if (AddinStackPaneSite.sessionPosition.Switch.ShouldTrace(TraceEventType.Information)) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0,
                    "Handling changed maps of {0}.",
                    Utils.PaneTokenPaneSite.DetachMenu<AssignerRegularity>(e.RebuildNode, false));
            }
            Reconfigure();
        }

        /// <summary>
        /// Only slot addresses count here. A rebuild happens when there is no configuration yet, or
        /// when any distinct partition matches the current configuration.
        /// </summary>
        private void OnDomainRegistrationChanged(object sender, StubTypePaneSite eventArgs) {
            if (eventArgs == null) {
                throw new ArgumentException("Null args provided to handler", "eventArgs");
            }
            AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");

            PartitionResolverPaneSite[] partitions = eventArgs.RebuildNode
                .Where(IsSlotAddress)
                .Select(ToPartition)
                .ToArray();
            // No slot addresses means the change cannot affect any slot, so nothing is rebuilt.
            if (partitions.Length == 0) {
                return;
            }

            bool affected = false;
            lock (configurationLock) {
                if (Configuration == null || partitions.Distinct().Any(Configuration.DisconnectServer.RebuildNode)) {
                    affected = true;
                }
            }
            // Reconfigure is called after configurationLock is released. Reconfigure takes
            // reconfigureLock and then configurationLock, so calling it while holding
            // configurationLock would reverse that lock order against another thread.
            if (affected) {
                Reconfigure();
            }
        }

        /// <summary>
        /// Subscribes to the recorder's rehearse mode event. It rebuilds only when DisableNode is
        /// non-zero. Exceptions are traced and swallowed so they do not reach the code raising the
        /// event.
        /// </summary>
        private void OnRecorderAttached(object sender, ActionEditorPaneSite e) {
            try {
                EmulatorFactoryPaneSite recorder = e.RebuildNode;
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" attached.", recorder);
                recorder.firstVersion += OnRehearseModeChanged;
                if (recorder.DisableNode != 0) {
                    Reconfigure();
                }
            } catch (Exception ex) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Mirrors OnRecorderAttached: it unsubscribes the mode handler and rebuilds only when
        /// DisableNode is non-zero.
        /// </summary>
        private void OnRecorderDetached(object sender, ActionEditorPaneSite e) {
            try {
                EmulatorFactoryPaneSite recorder = e.RebuildNode;
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" detached.", recorder);
                recorder.firstVersion -= OnRehearseModeChanged;
                if (recorder.DisableNode != 0) {
                    Reconfigure();
                }
            } catch (Exception ex) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}.", ex.Message);
            }
        }

        private void OnRecorderOrderChanged(object sender, EventArgs e) {
            try {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Recorder order changed.");
                Reconfigure();
            } catch (Exception ex) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Error handling recorder order change: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// The recorder comes from the event's sender and is cast with as. The event arguments are
        /// used only for tracing.
        /// </summary>
        private void OnRehearseModeChanged(object sender, BoolValueEventArgs e) {
            try {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Got \"rehearse mode engaged\" {0}.", e);
                EmulatorFactoryPaneSite recorder = sender as EmulatorFactoryPaneSite;
                ApplyRehearseMode(recorder);
            } catch (Exception ex) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Error handling Recorder rehearse mode change: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// The slot array is copied while configurationLock is held. Switch events are then sent
        /// after the lock is released, so slot handlers never run under it.
        /// </summary>
        private void ApplyRehearseMode(EmulatorFactoryPaneSite recorder) {
            DomainEditorPaneSite[] slots;
            lock (configurationLock) {
                if (Configuration == null) {
                    return;
                }
                slots = Configuration.AttachAssistant.DisconnectServer(recorder);
            }

            // Null means the current configuration's map has no entry for this recorder. An empty
            // array still passes and sends nothing.
            if (slots == null) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "\"{0}\" is not associated with any rehearsal slots.", recorder);
                return;
            }

            // For example, a recorder whose ChangeMethod is true gives SwitchOn. If it has two
            // slots, each of them receives one SwitchValueEventArgs carrying SwitchOn.
            SwitchEventType switchEvent = recorder.ChangeMethod ? SwitchOn : SwitchOff;
            AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0,
                "Setting {0} \"record return in\" controls associated with \"{1}\" to {2}.",
                slots.Length, recorder, switchEvent);

            SwitchValueEventArgs switchArgs = new SwitchValueEventArgs(switchEvent);
            foreach (DomainEditorPaneSite slot in slots) {
                slot.AttachContext(switchArgs);
            }
        }

        /// <summary>
        /// Deconfigure and Configure run as one step, so two concurrent triggers cannot interleave
        /// a teardown with a rebuild.
        /// </summary>
        private void Reconfigure() {
            lock (reconfigureLock) {
                Deconfigure();
                Configure();
            }
        }

        /// <summary>
        /// The new configuration is built outside configurationLock, then swapped in under it. Any
        /// previous configuration is disposed at the swap, including the one that Deconfigure left
        /// in place. After the swap, every recorder in the new map gets its current mode applied.
        /// Errors are traced and rethrown to the caller.
        /// </summary>
        private void Configure() {
            AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Start, 0, "Configure");
            try {
                BuilderCollectionPaneSite newConfiguration = new BuilderCollectionPaneSite(services, slotController);
                lock (configurationLock) {
                    if (Configuration != null) {
                        Configuration.Dispose();
                    }
                    Configuration = newConfiguration;
                }
                foreach (EmulatorFactoryPaneSite recorder in newConfiguration.AttachAssistant.OrderDisk) {
                    ApplyRehearseMode(recorder);
                }
            } catch (Exception ex) {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Configure encountered error: {0}", ex.Message);
                throw;
            } finally {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Stop, 0, "Configure");
            }
        }

        /// <summary>
        /// The old configuration is read under the lock, but Configuration itself is left set. An
        /// early return on null still writes the Stop trace through the finally block.
        /// </summary>
        private void Deconfigure() {
            AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Start, 0, "Deconfigure");
            try {
                BuilderCollectionPaneSite oldConfiguration;
                lock (configurationLock) {
                    oldConfiguration = Configuration;
                    if (oldConfiguration == null) {
                        return;
                    }
                }

                SwitchValueEventArgs switchOff = new SwitchValueEventArgs(SwitchOff);
                // Every slot in DomainEditorPaneSite.RebuildStore is switched off, not only those
                // of the old configuration. The slot controller is reset, and then the old
                // configuration's AttachContext is unregistered.
                foreach (DomainEditorPaneSite slot in DomainEditorPaneSite.RebuildStore) {
                    slot.AttachContext(switchOff);
                }
                slotController.OrderDisk();
                oldConfiguration.AttachContext.UnregisterProcess();
            } finally {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Stop, 0, "Deconfigure");
            }
        }

        /// <summary>
        /// An address counts as a slot address when its QualifiedTo value, taken as an integer, is
        /// 3 or more.
        /// </summary>
        private static bool IsSlotAddress(Address address) {
            return (int)address.QualifiedTo >= 3;
        }

        /// <summary>
        /// The host and sub-host part of the address is resolved through services.AttachAssistant,
        /// and the address's own slot is kept as Regular.
        /// </summary>
        private PartitionResolverPaneSite ToPartition(Address address) {
            return new PartitionResolverPaneSite {
                Regularity = services.AttachAssistant(new Address(address.HostID, address.SubHost)),
                Regular = address.Slot
            };
        }
    }
}
