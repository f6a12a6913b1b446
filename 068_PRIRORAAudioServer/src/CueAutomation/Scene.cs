/*
 * A serializable scene that extends Snapshot with a name, a per-scene filter and a crossfade
 * filter. It raises SceneChanged whenever the name is set or either filter reports a change. Both
 * the public constructor and the after-deserialization hook subscribe to the filters' change
 * events. When deserializing, the hook does that subscription and substitutes a fresh filter for
 * any that came back null. The three fields are written under DataContract and under protobuf
 * member numbers 1 to 3.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
    [DataContract]
    [ProtoContract(IgnoreListHandling = true)]
    public class Scene : AudioServer.Snapshots.Snapshot
    {
        [DataMember]
        [ProtoMember(1)]
        private string m_name;
        
        [DataMember]
        [ProtoMember(2)]
        private PerSceneFilter m_filter;

        [DataMember]
        [ProtoMember(3)]
        private AudioServer.Snapshots.CrossfadeFilter m_crossfadeFilter;

        private const int MaxNameLength = 100;
        
        public event EventHandler<SceneChangedEventArgs> SceneChanged;

        /// <summary>
        /// Used for deserialization. It subscribes to nothing and sets no filters, so OnDeseriaised
        /// must complete the object.
        /// </summary>
        private Scene()
        {
        }

        public Scene(string name, AudioServer.Snapshots.CrossfadeFilter crossfadeFilter, PerSceneFilter sceneFilter)
        {
            m_name = name;
            m_filter = sceneFilter;
            m_crossfadeFilter = crossfadeFilter;
            // Both filters must be non-null here, or subscribing throws.
            m_filter.FilterChanged += FilterChanged;
            m_crossfadeFilter.FilterChanged += CrossfadeFilterChanged;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // Longer names are cut to the limit, so a 130-character name keeps its first 100
                // characters. The event fires even when the value is unchanged.
                m_name = (value.Length > MaxNameLength ? value.Substring(0, MaxNameLength) : value);
                RaiseSceneChanged();
            }
        }

        public PerSceneFilter Filter => m_filter;
        public AudioServer.Snapshots.CrossfadeFilter CrossfadeFilter => m_crossfadeFilter;

        public bool UpdateFiltersForPath(RegularAndRegularity args, string debugString, bool addPath)
        {
            // The non-short-circuit | updates both filters even when the first returns true. The
            // result is true if either returns true, and a null filter counts as false.
            return Filter?.SetFilterToConform(args, debugString, addPath) == true | CrossfadeFilter?.SetFilterToConform(args, debugString, addPath) == true;
        }

        public void RaiseSceneChanged()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list if a handler unsubscribes in between.
            var sceneChanged = SceneChanged;
            sceneChanged?.Invoke(this, new SceneChangedEventArgs());
        }

        private void FilterChanged()
        {
            RaiseSceneChanged();
        }

        private void CrossfadeFilterChanged(object sender, AudioServer.Snapshots.CrossfadeFilter.CrossfadeFilterChangedEventArgs e)
        {
            RaiseSceneChanged();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
        }

        [OnDeserialized]
        [ProtoAfterDeserialization]
        private void OnDeseriaised(StreamingContext context)
        {
            // Replacing a missing filter keeps Filter and CrossfadeFilter non-null for callers
            // after loading.
            if (m_filter == null)
            {
                m_filter = new PerSceneFilter();
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnDeseriaised: Scene filter null on deserialise. Creating new filter.");
            }

            // Without this subscription, filter changes on a loaded scene would never raise
            // SceneChanged.
            m_filter.FilterChanged += FilterChanged;

            if (m_crossfadeFilter == null)
            {
                m_crossfadeFilter = new AudioServer.Snapshots.CrossfadeFilter();
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnDeseriaised: Crossfade filter null on deserialise. Creating new filter.");
            }

            m_crossfadeFilter.FilterChanged += CrossfadeFilterChanged;
        }
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Scene");

        /// <summary>
        /// The args for the SceneChanged event.
        /// </summary>
        public class SceneChangedEventArgs : EventArgs
        {
        }
    }
}
