/*
 * Keeps each recorder's resolver list set to a contiguous slice of the shared
 * ResourceQueueMemoryResolver pool, sized by a per-sample-rate mapping limit, so recorder number n
 * gets the slice starting at (n - 1) × limit. A sample-rate change remaps every listed recorder,
 * an attach subscribes to number changes and maps the recorder, and a detach unsubscribes and
 * releases it. The owners table records which recorder last claimed each resolver, and syncRoot
 * serialises remapping and releasing.
 */
namespace RehearseMode {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    internal sealed class EditorStackMemoryResolver {
        /// <summary>
        /// Snapshot of the pool in its enumeration order; slicing by offset depends on this order
        /// staying fixed.
        /// </summary>
        private static readonly ResourceQueueMemoryResolver[] allResolvers =
            ResourceQueueMemoryResolver.RebuildControl.ToArray();

        /// <summary>
        /// Shared empty array for recorder number 0 and for released recorders.
        /// </summary>
        private static readonly ResourceQueueMemoryResolver[] noResolvers = new ResourceQueueMemoryResolver[0];
        private uint mappingLimit;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Every pool resolver is a key from the start, so indexing owners by a pool member never
        /// misses.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ResourceQueueMemoryResolver, Recorder> owners =
            allResolvers.ToDictionary(resolver => resolver, resolver => (Recorder) null);

        /// <summary>
        /// The limit is set after subscribing to sample-rate changes; a limit other than 0 remaps
        /// the recorders already listed.
        /// </summary>
        public EditorStackMemoryResolver(Client client) {
            client.SampleRateChanged += OnSampleRateChanged;
            UpdateMappingLimit(client);

            XmlFileResolverMemoryResolver.urlInstance += OnRecorderAttached;
            XmlFileResolverMemoryResolver.generatorCache += OnRecorderDetached;
        }

        /// <summary>
        /// With 0, every recorder with a non-zero number gets an empty slice of length 0.
        /// </summary>
        private static uint GetMappingLimit(SampleRate sampleRate) {
            switch (sampleRate) {
                case SampleRate.sr1:
                    return 64;
                case SampleRate.sr2:
                    return 32;
                default:
                    return 0;
            }
        }

        private void UpdateMappingLimit(Client client) {
            MappingLimit = GetMappingLimit(client.SampleRate);
        }

        private uint MappingLimit {
            get { return mappingLimit; }
            // Remapping only on a real change means repeated notifications at the same rate do no
            // work.
            set {
                if (mappingLimit == value) {
                    return;
                }

                mappingLimit = value;
                RemapAllRecorders();
            }
        }

        private void RemapAllRecorders() {
            foreach (var recorder in XmlFileResolverMemoryResolver.ExtractComponent) {
                RemapRecorder(recorder);
            }
        }

        /// <summary>
        /// Replaces the recorder's slice and moves ownership from the old resolvers to the new ones
        /// under the lock.
        /// </summary>
        private void RemapRecorder(Recorder recorder) {
            lock (syncRoot) {
                var current = recorder.JoinMemory.JoinVector;
                var regulators = GetResolvers(recorder.RecorderNumber);
                // Slices are contiguous, so equal length and equal first resolver number mean the
                // same slice; e.g. recorder 2 at limit 32 keeps its slice while it still starts at
                // pool index 32. An empty current list always remaps, and the short-circuit keeps
                // regulators[0] from being read when regulators is empty.
                if ((current.Length != 0) && (current.Length == regulators.Length) &&
                    (current[0].DisableRegistry == regulators[0].DisableRegistry)) {
                    return;
                }

                recorder.JoinMemory.JoinVector = regulators;
                // Only entries still owned by this recorder are cleared, so a resolver that
                // another recorder has claimed since then keeps that owner.
                foreach (var t in current) {
                    if (owners[t] == recorder) {
                        owners[t] = null;
                    }
                }

                // The recorder mapped most recently to a resolver becomes its owner, replacing any
                // earlier one.
                foreach (var regular in regulators) {
                    owners[regular] = recorder;
                }
            }
        }

        private void ReleaseRecorder(Recorder recorder) {
            lock (syncRoot) {
                // Unlike remapping, every entry in the recorder's list is cleared without checking
                // who owns it.
                foreach (var t in recorder.JoinMemory.JoinVector) {
                    owners[t] = null;
                }

                recorder.JoinMemory.JoinVector = noResolvers;
            }
        }

        private ResourceQueueMemoryResolver[] GetResolvers(int recorderNumber) {
            if (recorderNumber == 0) {
                return noResolvers;
            }

            // The int times uint product is a long; e.g. number 3 at limit 32 copies pool entries
            // 64 to 95. A slice running past the pool end, or a negative number, makes Array.Copy
            // throw, which the event handlers trace.
            var offset = (recorderNumber - 1) * MappingLimit;
            var regulators = new ResourceQueueMemoryResolver[MappingLimit];
            Array.Copy(allResolvers, offset, regulators, 0, MappingLimit);
            return regulators;
        }

        private void OnSampleRateChanged(object sender, EventArgs args) {
            UpdateMappingLimit((Client) sender);
        }

        private void OnRecorderAttached(object sender, RecorderEventArgs args) {
            try {
                var recorder = args.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Recorder \"{0}\" attached.", recorder);
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                RemapRecorder(recorder);
            }
            catch (Exception exception) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0,
                    "Error handling attachment of recorder: {0}.", exception.Message);
            }
        }

        private void OnRecorderDetached(object sender, RecorderEventArgs args) {
            try {
                var recorder = args.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Recorder \"{0}\" detached.", recorder);
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                ReleaseRecorder(recorder);
            }
            catch (Exception exception) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0,
                    "Error handling detachment of recorder: {0}.", exception.Message);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs args) {
            try {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                    "Got \"recorder number changed\" {0}.", args);
                RemapRecorder((Recorder) sender);
            }
            catch (Exception exception) {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error, 0, "Error handling Recorder number change: {0}.", exception.Message);
            }
        }
    }
}
