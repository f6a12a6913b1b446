/*
 * A scene is a serialisable snapshot with a name, a per-scene filter and a crossfade filter. It
 * reports a change to the name or to either filter as a single SceneChanged event. The public
 * constructor subscribes to both filters' change events. Deserialisation does not use that
 * constructor, so OnDeserialized repeats the wiring and replaces any filter missing from the
 * stored data with a new one. The three fields carry both DataContract and protobuf tags 1 to 3.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// A named snapshot holding its own per-scene filter and crossfade filter.
    /// </summary>
    [ProtoContract(IgnoreListHandling = true)]
    [DataContract]
    public class Scene : Snapshot
    {
        #region Member Data

        private const int MaxNameLength = 100;

        [DataMember]
        [ProtoMember(1)]
        private string m_name;

        [DataMember]
        [ProtoMember(2)]
        private PerSceneFilter m_filter;

        [DataMember]
        [ProtoMember(3)]
        private CrossfadeFilter m_crossfadeFilter;

        private static readonly SeverityTraceSource m_trace = new SeverityTraceSource("Scene");

        #endregion // Member Data

        #region Constructors

        /// <summary>
        /// Parameterless constructor for the serialisers. It leaves both filters unset until
        /// OnDeserialized fills and wires them.
        /// </summary>
        private Scene()
        {
        }

        public Scene(string name, CrossfadeFilter crossfadeFilter, PerSceneFilter sceneFilter)
        {
            m_name = name;
            m_filter = sceneFilter;
            m_crossfadeFilter = crossfadeFilter;
            // These subscriptions make edits made directly on either filter show up as
            // SceneChanged.
            m_filter.FilterChanged += OnFilterChanged;
            m_crossfadeFilter.FilterChanged += OnCrossfadeFilterChanged;
        }

        #endregion // Constructors

        #region Events

        public event EventHandler<SceneChangedEventArgs> SceneChanged;

        #endregion // Events

        #region Properties

        /// <summary>
        /// The scene name, truncated to a maximum of 100 characters.
        /// </summary>
        public string Name
        {
            get => m_name;
            set
            {
                // Longer names are cut to their first 100 characters; for example, a 130-character
                // name keeps characters 0 to 99. SceneChanged is raised on every set, even when
                // the name is the same.
                m_name = value.Length > MaxNameLength ? value.Substring(0, MaxNameLength) : value;
                RaiseSceneChanged();
            }
        }

        public PerSceneFilter Filter => m_filter;

        public CrossfadeFilter CrossfadeFilter => m_crossfadeFilter;

        #endregion // Properties

        #region Filter Handling

        /// <summary>
        /// Adds or removes the path in both filters. Returns true if either filter changed.
        /// </summary>
        public bool UpdateFiltersForPath(RegularAndRegularity args, string debugString, bool addPath)
        {
            // addPath and its negation are passed together, so one call either adds or removes the
            // path, never both.
            bool changed = Filter.SetFilterToConform(args, debugString, addPath, !addPath);
            // The non-short-circuit | ensures the crossfade filter is still updated when the scene
            // filter has already changed.
            changed = CrossfadeFilter.SetFilterToConform(args, debugString, addPath, !addPath) | changed;
            return changed;
        }

        #endregion // Filter Handling

        #region Event Handling

        public void RaiseSceneChanged()
        {
            SceneChanged?.Invoke(this, new SceneChangedEventArgs());
        }

        private void OnFilterChanged()
        {
            RaiseSceneChanged();
        }

        private void OnCrossfadeFilterChanged(object sender, CrossfadeFilter.CrossfadeFilterChangedEventArgs e)
        {
            RaiseSceneChanged();
        }

        #endregion // Event Handling

        #region Serialisation

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
        }

        [OnDeserialized]
        [ProtoAfterDeserialization]
        private void OnDeserialized(StreamingContext context)
        {
            // Stored data without a filter gets a new filter and an error trace, so the field is
            // not left null.
            if (m_filter == null)
            {
                m_filter = new PerSceneFilter();
                m_trace.TraceEvent(TraceEventType.Error, 0, "OnDeseriaised: Scene filter null on deserialise. Creating new filter.");
            }
            // Subscribing after the null check attaches the handler to the filter the scene
            // actually keeps.
            m_filter.FilterChanged += OnFilterChanged;

            if (m_crossfadeFilter == null)
            {
                m_crossfadeFilter = new CrossfadeFilter();
                m_trace.TraceEvent(TraceEventType.Error, 0, "OnDeseriaised: Crossfade filter null on deserialise. Creating new filter.");
            }
            m_crossfadeFilter.FilterChanged += OnCrossfadeFilterChanged;
        }

        #endregion // Serialisation

        #region Event Args

        /// <summary>
        /// Carries no data, so handlers must re-read the scene they receive as sender.
        /// </summary>
        public class SceneChangedEventArgs : EventArgs
        {
        }

        #endregion // Event Args
    }
}
