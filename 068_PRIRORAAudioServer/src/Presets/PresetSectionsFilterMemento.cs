/*
 * Holds a serializable filter of auto section and processing section names, kept as string sets so
 * each name is stored once. Each constructor fills both sets, either from raw names or from enum
 * values converted by ToString. The list properties copy the sets out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
    [DataContract]
    public class PresetSectionsFilterMemento
    {
        public PresetSectionsFilterMemento(List<string> autoSectionNames, List<string> processingSectionNames)
        {
            m_autoSectionsNamesSet = new HashSet<string>(autoSectionNames);
            m_processingSectionsNameSet = new HashSet<string>(processingSectionNames);
        }

        public PresetSectionsFilterMemento(IReadOnlyList<AutoSection> autoSections,
            IReadOnlyList<ProcessingSection> procSections)
        {
            m_autoSectionsNamesSet =
                autoSections.Select(s => s.ToString()).ToHashSet<string>();
            m_processingSectionsNameSet =
                procSections.Select(s => s.ToString()).ToHashSet<string>();
        }

        /// <summary>
        /// Each read builds a new list in the set's enumeration order, which need not match the
        /// order in which the names were supplied.
        /// </summary>
        public IReadOnlyList<string> AutoSectionsStringList => m_autoSectionsNamesSet.ToList();

        public IReadOnlyList<string> ProcSectionsStringList => m_processingSectionsNameSet.ToList();

        public override string ToString()
        {
            return
                $"AutoSection names:\"{m_autoSectionsNamesSet.AsString()}\" ProcSection names:\"{m_processingSectionsNameSet.AsString()}\"";
        }

        #region Data

        [DataMember] private HashSet<string> m_autoSectionsNamesSet;
        [DataMember] private HashSet<string> m_processingSectionsNameSet;

        #endregion Data
    }
}
