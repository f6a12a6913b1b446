/*
 * Bundles the PathPresetMementos captured from the component paths of one formatted path with an
 * instance id, the stored auto section names, the source FormatId and whether the source path
 * implements the whole format. The data contract serializes the five private fields, and the
 * read-only properties only expose them. HasValidMementoList decides whether such a bundle can be
 * recalled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
    /// <summary>
    ///     A memento containing, for each regular-component of Path, a PathPresetMemento
    ///     If there are N number of regular-components, there will be N number of stored cue
    ///     snapshots capturing the regular-components correctly formatted.
    /// </summary>
    [DataContract]
    public class FormattedPathPresetMemento
    {
        public FormattedPathPresetMemento(Guid id, List<PathPresetMemento> mementos, List<string> sectionNames,
            FormatId formatIdData, bool pathImplementsEntireFormat)
        {
            // The assert requires at least one memento, so HasValidData is expected to be true for
            // any instance built through this constructor.
            PriroraAssert.Assert(mementos != null && mementos.Count > 0, "Invalid memento list!");
            m_instanceId = id;
            m_mementos = mementos;
            m_autoSectionNames = sectionNames;
            m_formatIdData = formatIdData;
            m_pathImplementsEntireFormat = pathImplementsEntireFormat;
        }

        public IReadOnlyList<PathPresetMemento> Mementos => m_mementos;

        public Guid InstanceId => m_instanceId;

        public FormatId FormatIdData => m_formatIdData;
        public IReadOnlyList<string> AutoSectionNames => m_autoSectionNames;
        public bool PathImplementsEntireFormat => m_pathImplementsEntireFormat;

        public bool HasValidData => m_mementos.Count > 0;

        public override string ToString()
        {
            return $"{InstanceId} {FormatIdData}({m_pathImplementsEntireFormat}) {m_mementos.Count} mementos, sections = {(m_autoSectionNames.AsString())}";
        }

        /// <summary>
        /// Valid means non-null with at least one memento, and then either one memento per format
        /// component or a path that implements the entire format. For example, a 2-component format
        /// with 2 mementos passes, while 1 memento passes only when PathImplementsEntireFormat is
        /// true.
        /// </summary>
        public static bool HasValidMementoList(FormattedPathPresetMemento memento)
        {
            if (memento != null)
                if (memento.Mementos?.Count > 0)
                    return memento.Mementos.Count ==
                           memento.FormatIdData.NumComponents ||
                           memento.PathImplementsEntireFormat;


            return false;
        }


        #region Data

        [DataMember] private Guid m_instanceId;
        [DataMember] private FormatId m_formatIdData;
        [DataMember] private List<string> m_autoSectionNames;
        [DataMember] private List<PathPresetMemento> m_mementos;
        [DataMember] private bool m_pathImplementsEntireFormat;

        #endregion Data
    }
}
