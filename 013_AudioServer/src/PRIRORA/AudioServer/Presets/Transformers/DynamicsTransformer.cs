/*
 * Moves snapshot data stored under one dynamics auto section to another, and drops link-bus
 * entries. For each generic storage memento in the given auto section, it sets the target section
 * and replaces one name fragment in its name with another. Any generic memento whose name then
 * contains "LinkBus" is queued during the walk and removed once the walk is over. transformedCount
 * and mementosToRemove are working state reset at the start of each Transform call. TransformFrom
 * and TransformTo only appear in the trace output here.
 */
#region Using Directives
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion Using Directives

namespace PRIRORA.AudioServer.Presets.Transformers
{
    public class DynamicsTransformer : global::AudioServer.XmlFileType
    {
        /// <summary>
        /// The from and to UI sections are stored as labels. The actual matching uses
        /// fromAutoSection, and renaming uses the two name fragments.
        /// </summary>
        public DynamicsTransformer(PresetUISection from, PresetUISection to, AutoSection fromAutoSection,
            AutoSection toAutoSection, string fromFuncnamePart, string toFuncnamePart) {
            TransformFrom = from;
            TransformTo = to;
            this.fromAutoSection = fromAutoSection;
            this.toAutoSection = toAutoSection;
            this.fromFuncnamePart = fromFuncnamePart;
            this.toFuncnamePart = toFuncnamePart;
        }

        private readonly AutoSection fromAutoSection;
        private readonly AutoSection toAutoSection;
        private readonly string fromFuncnamePart;
        private readonly string toFuncnamePart;


        private int transformedCount; //count of the number of transformed mementos
        /// <summary>
        /// Filled by TransformMemento and consumed after the walk, so the snapshot is not changed
        /// while ForEveryMemento is walking it. It is null outside Transform.
        /// </summary>
        private List<ISnapshotMemento> mementosToRemove;


        private PresetUISection transformFrom;
        public PresetUISection TransformFrom
        {
            get => transformFrom;
            private set => transformFrom = value;
        }
        private PresetUISection transformTo;
        public PresetUISection TransformTo
        {
            get => transformTo;
            private set => transformTo = value;
        }


        /// <summary>
        /// Callback for ForEveryMemento that needs the list created by Transform. Mementos that are
        /// not generic storage mementos are left untouched.
        /// </summary>
        private void TransformMemento(ISnapshotMemento memento)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "TransformMemento: STARTS for memento [{0}]", memento);

            if (memento is SnapshotGenericStorageMemento snapshotGenericStorageMemento)
            {
                if (snapshotGenericStorageMemento.AutoSection == fromAutoSection)
                {
                    snapshotGenericStorageMemento.AutoSection = toAutoSection;
                    // String.Replace changes every case-sensitive occurrence. With "Comp" to
                    // "Gate", "Comp1Comp" becomes "Gate1Gate".
                    snapshotGenericStorageMemento.Name = snapshotGenericStorageMemento.Name.Replace(fromFuncnamePart, toFuncnamePart);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "TransformMemento: Transforming this one!");
                    transformedCount++;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "TransformMemento: Not from autosection [{0}] so not transforming.", fromAutoSection);
                }

                //if node name contains LinkBus. Remove any snapshot linkbus found.
                if (snapshotGenericStorageMemento.Name.Contains("LinkBus"))
                {
                    // The test uses the name after any renaming and runs whether or not this
                    // memento was moved, so a memento can be both counted and removed.
                    trace.TraceEvent(TraceEventType.Verbose, 0, "TransformMemento: Removing this one!");
                    mementosToRemove.Add(snapshotGenericStorageMemento);
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "TransformMemento: Not a generic storage memento so not transforming.");
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "TransformMemento: END.");
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DynamicsTransformer");

        /// <summary>
        /// The memento list is created before the walk and cleared after removal. Mementos that are
        /// moved but not queued for removal stay in the snapshot with their new section and name.
        /// </summary>
        public void Transform(PRIRORA.AudioServer.Snapshots.Snapshot snapshot)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Transform: Transform process starting from {0} to {1}", TransformFrom, TransformTo);

            mementosToRemove = new List<ISnapshotMemento>();

            transformedCount = 0;

            snapshot.ForEveryMemento(TransformMemento);

            foreach (ISnapshotMemento memento in mementosToRemove)
            {
                // Each queued memento can remove several mementos that share its identity, so the
                // removed count traced below counts queued entries, not mementos removed.
                snapshot.RemoveAllMementosWhichMatchThisMementosIdentity(memento);
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "Transform: Transformed {0} mementoes and removed {1} mementoes", transformedCount, mementosToRemove.Count);

            // Clearing the list means TransformMemento can only run inside a Transform call.
            mementosToRemove = null;
        }
    }
}
