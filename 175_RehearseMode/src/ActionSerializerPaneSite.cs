namespace RehearseMode {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Maps each recorder to the rehearsal slots associated with it.
    /// </summary>
    internal sealed class ActionSerializerPaneSite {
        private readonly Dictionary<EmulatorFactoryPaneSite, List<DomainEditorPaneSite>> slotsByRecorder;
        private List<DomainEditorPaneSite> slotsOfCurrentRecorder;

        public ActionSerializerPaneSite() {
            // Takes a snapshot of the recorders present now; recorders attached later are unknown
            // until the next rebuild.
            slotsByRecorder = DirectoryEventArgsPaneSite.AttachContext.ToDictionary(
                recorder => recorder,
                recorder => new List<DomainEditorPaneSite>());
        }

        /// <summary>
        /// The recorders known to this map.
        /// </summary>
        public IEnumerable<EmulatorFactoryPaneSite> OrderDisk {
            get { return slotsByRecorder.Keys; }
        }

        /// <summary>
        /// Whether <paramref name="slot"/> is associated with any recorder.
        /// </summary>
        public bool RebuildStore(DomainEditorPaneSite slot) {
            // Linear scan over every recorder's list; used to keep a slot tied to at most one
            // recorder.
            return slotsByRecorder.Any(pair => pair.Value.Contains(slot));
        }

        private List<DomainEditorPaneSite> SlotsOfCurrentRecorder {
            get { return slotsOfCurrentRecorder; }
            set { slotsOfCurrentRecorder = value; }
        }

        /// <summary>
        /// Walks the items of every recorder, making that recorder current
        /// so that slots can be added to it while it is being visited.
        /// </summary>
        public IEnumerable<VectorStackPaneSite> AttachAssistant {
            get {
                try {
                foreach (KeyValuePair<EmulatorFactoryPaneSite, List<DomainEditorPaneSite>> pair in slotsByRecorder) {
                    // The current recorder is set only while its items are being yielded, so
                    // AttachContext called by the consumer at that time adds to the right list.
                    SlotsOfCurrentRecorder = pair.Value;
                    foreach (VectorStackPaneSite item in pair.Key.Exit()) {
                        yield return item;
                    }
                }
                } finally {
                // Reached when the walk runs to the end or the consumer stops early and disposes
                // the walk.
                SlotsOfCurrentRecorder = null;
                }
            }
        }

        /// <summary>
        /// The slots associated with <paramref name="recorder"/>, or null if
        /// the recorder is unknown.
        /// </summary>
        public DomainEditorPaneSite[] DisconnectServer(EmulatorFactoryPaneSite recorder) {
            if (!slotsByRecorder.ContainsKey(recorder)) {
                return null;
            }
            // Returns a copy, so later additions do not change arrays already handed out.
            return slotsByRecorder[recorder].ToArray();
        }

        /// <summary>
        /// Associates <paramref name="slot"/> with the recorder currently
        /// being visited.
        /// </summary>
        public bool AttachContext(DomainEditorPaneSite slot) {
            // Outside a walk of AttachAssistant there is no current recorder, so the slot is not
            // added and false is returned.
            if (SlotsOfCurrentRecorder == null) {
                return false;
            }
            // A slot already tied to any recorder, including the current one, throws rather than
            // being added twice.
            if (RebuildStore(slot)) {
                throw new ArgumentException("Slot has already been ");
            }
            SlotsOfCurrentRecorder.Add(slot);
            return true;
        }
    }
}
