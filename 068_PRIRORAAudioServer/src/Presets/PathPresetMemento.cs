using System.Runtime.Serialization;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
    /// <summary>
    ///     This is an automation memento stored with FormattedPathPresetMemento wrapper.
    ///     This, along with the path it is stored at, is the minimum data required to store/recall
    ///     automation settings of a path.
    /// </summary>
    [DataContract]
    public class PathPresetMemento
    {
        /// <summary>
        /// The automation version is stored beside the snapshot so recall can upgrade the snapshot
        /// from that version before firing it.
        /// </summary>
        public PathPresetMemento(RegularAndRegularity pathRegularAndRegularity, Snapshot snap, int automationVersion)
        {
            PriroraAssert.Assert(snap != null,
                $"PresetMemento: Cannot have null snapshot data for {pathRegularAndRegularity}");

            m_pathRegularAndRegularity = pathRegularAndRegularity;
            m_mementoSnapshot = snap;
            m_automationVersion = automationVersion;
        }

        public RegularAndRegularity PathRegularAndRegularity => m_pathRegularAndRegularity;

        public Snapshot MementoSnapshot => m_mementoSnapshot;

        public int AutomationVersion => m_automationVersion;

        #region Data

        /// <summary>
        /// Serialized fields; the stored path identity is compared with the recall target's
        /// regularity to decide on source-setting propagation.
        /// </summary>
        [DataMember] private RegularAndRegularity m_pathRegularAndRegularity;
        [DataMember] private Snapshot m_mementoSnapshot;
        [DataMember] private int m_automationVersion;

        #endregion Data
    }
}
