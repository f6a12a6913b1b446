/*
 * Defines the serialisable messages for desk and path presets. They cover commands on a preset
 * chosen by id, descriptive info about stored presets, and recall data that pairs a preset's path
 * with target paths and filter sections. They also cover preview entries and sets of processing
 * sections. Each class keeps private fields with explicit protobuf tags, and mostly explicit
 * DataMember names, and exposes them through read-only properties.
 * DeskPresetRecallDataValueEventArgs nests a list of PathRecallData. Parameterless constructors
 * start collections empty, while constructors with arguments keep the caller's collections by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.PresetAssignerArgs
{
    [DataContract]
    [ProtoContract]
    public class DeskPresetCommandValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// This DataMember has no explicit name, so its contract name follows the field name, and
        /// renaming the field changes the serialised form.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private Guid m_presetId;

        [DataMember(Name = "m_deskPresetCommand"), ProtoMember(2)]
        private DeskPresetCommand m_deskPresetCommand;

        public DeskPresetCommandValueEventArgs(Guid presetId, DeskPresetCommand command)
        {
            m_presetId = presetId;

            m_deskPresetCommand = command;
        }

        /// <summary>
        /// Guid.Empty means no preset is identified; the command keeps its enum default.
        /// </summary>
        public DeskPresetCommandValueEventArgs()
        {
            m_presetId = Guid.Empty;
        }

        public Guid PresetId => m_presetId;

        public DeskPresetCommand Command => m_deskPresetCommand;
    }

    [DataContract]
    [ProtoContract]
    public class DeskPresetInfo
    {
        /// <summary>
        /// Shared empty info with empty ids, the minimum creation time and empty strings. Its
        /// private setters keep it from being changed through this class.
        /// </summary>
        public static readonly DeskPresetInfo Blank
            = new DeskPresetInfo(Guid.Empty, DateTime.MinValue, Guid.Empty, "", "");

        public DeskPresetInfo(Guid instanceId, DateTime creationTime, Guid creatorId, string creatorName,
            string description)
        {
            InstanceId = instanceId;
            CreationTime = creationTime;
            CreatorId = creatorId;
            CreatorName = creatorName;
            Description = description;
        }

        public DeskPresetInfo()
        {
        }

        [DataMember(Name = "m_instanceId"), ProtoMember(1)]
        public Guid InstanceId { get; private set; }

        [DataMember(Name = "m_creationTime"), ProtoMember(2)]
        public DateTime CreationTime { get; private set; }

        [DataMember(Name = "m_creatorId"), ProtoMember(3)]
        public Guid CreatorId { get; private set; }

        [DataMember(Name = "m_creatorName"), ProtoMember(4)]
        public string CreatorName { get; private set; }

        [DataMember(Name = "m_description"), ProtoMember(5)]
        public string Description { get; private set; }

        /// <summary>
        /// Puts every field on one line for logging; a null string shows as empty text inside the
        /// interpolation.
        /// </summary>
        public override string ToString()
        {
            return
                $"ID={InstanceId}, CreationTime={CreationTime}, CreatorID={CreatorId}, CreatorName={CreatorName}, Description={Description}";
        }
    }

    [DataContract]
    [ProtoContract]
    public class DeskPresetInfoListValueEventArgs : ValueEventArgs
    {
        [DataMember(Name = "m_infoList"), ProtoMember(1)]
        private List<DeskPresetInfo> m_infoList;

        public DeskPresetInfoListValueEventArgs()
        {
            m_infoList = new List<DeskPresetInfo>();
        }

        /// <summary>
        /// Keeps the caller's list, so later changes to that list show through InfoList; a null
        /// list is stored as given.
        /// </summary>
        public DeskPresetInfoListValueEventArgs(List<DeskPresetInfo> infoList)
        {
            m_infoList = infoList;
        }

        public IReadOnlyList<DeskPresetInfo> InfoList => m_infoList;
    }

    [DataContract]
    [ProtoContract]
    public class DeskPresetInfoValueEventArgs : ValueEventArgs
    {
        [DataMember(Name = "m_deskPresetInfo"), ProtoMember(1)]
        private DeskPresetInfo m_deskPresetInfo;

        public DeskPresetInfoValueEventArgs()
        {
            m_deskPresetInfo = new DeskPresetInfo();
        }

        public DeskPresetInfoValueEventArgs(DeskPresetInfo info)
        {
            m_deskPresetInfo = info;
        }

        public DeskPresetInfo Info => m_deskPresetInfo;
    }

    [DataContract]
    [ProtoContract]
    public class DeskPresetRecallDataValueEventArgs : ValueEventArgs
    {
        [DataMember(Name = "m_presetId"), ProtoMember(1)]
        private Guid m_presetId;

        [DataMember(Name = "m_pathRecallDataList"), ProtoMember(2)]
        private List<PathRecallData> m_pathRecallDataList;

        public DeskPresetRecallDataValueEventArgs()
        {
            m_pathRecallDataList = new List<PathRecallData>();
        }

        /// <summary>
        /// The assertion requires at least one path entry. A null list throws
        /// NullReferenceException at the Count access before the assertion runs. The parameterless
        /// constructor skips this check and gives an empty list with Guid.Empty.
        /// </summary>
        public DeskPresetRecallDataValueEventArgs(Guid presetId, List<PathRecallData> pathRecallDataList)
        {
            PriroraAssert.Assert(pathRecallDataList.Count > 0, "Invalid path recall data count!");

            m_presetId = presetId;
            m_pathRecallDataList = pathRecallDataList;
        }

        public Guid PresetId => m_presetId;

        public IReadOnlyList<PathRecallData> PathRecallDataList => m_pathRecallDataList;
    }

    [DataContract]
    [ProtoContract]
    public class PathPresetCommandValueEventArgs : ValueEventArgs
    {
        [DataMember(Name = "m_command"), ProtoMember(1)]
        private PathPresetCommand m_command;

        [DataMember(Name = "m_pathRegularAndRegularityList"), ProtoMember(2)]
        private List<RegularAndRegularity> m_pathRegularAndRegularityList;

        public PathPresetCommandValueEventArgs()
        {
            m_pathRegularAndRegularityList = new List<RegularAndRegularity>();
        }

        /// <summary>
        /// Pairs one path command with the paths it names; the list is kept by reference and a null
        /// list is stored as given.
        /// </summary>
        public PathPresetCommandValueEventArgs(PathPresetCommand command,
            List<RegularAndRegularity> regularAndRegularityList)
        {
            m_command = command;
            m_pathRegularAndRegularityList = regularAndRegularityList;
        }

        public PathPresetCommand Command => m_command;

        public IReadOnlyList<RegularAndRegularity> PathRegularAndRegularityList => m_pathRegularAndRegularityList;
    }

    [DataContract]
    [ProtoContract]
    public class PathPresetPreviewData
    {
        [DataMember(Name = "m_path"), ProtoMember(1)]
        private RegularAndRegularity m_path;

        [DataMember(Name = "m_pathInfo"), ProtoMember(2)]
        private string m_pathInfo;

        /// <summary>
        /// Pairs a path with its text; the parameterless constructor below gives an empty path and
        /// empty text instead of nulls.
        /// </summary>
        public PathPresetPreviewData(RegularAndRegularity path, string infoStr)
        {
            m_path = path;
            m_pathInfo = infoStr;
        }

        public PathPresetPreviewData()
        {
            m_path = new RegularAndRegularity();
            m_pathInfo = string.Empty;
        }

        public RegularAndRegularity Path => m_path;

        public string InfoStr => m_pathInfo;
    }

    [DataContract]
    [ProtoContract]
    public class PathPresetPreviewDataListValueEventArgs : ValueEventArgs
    {
        [DataMember(Name = "m_pathList"), ProtoMember(1)]
        private List<PathPresetPreviewData> m_pathList;

        public PathPresetPreviewDataListValueEventArgs()
        {
            m_pathList = new List<PathPresetPreviewData>();
        }

        public PathPresetPreviewDataListValueEventArgs(List<PathPresetPreviewData> pathList)
        {
            m_pathList = pathList;
        }

        public IReadOnlyList<PathPresetPreviewData> PathList => m_pathList;
    }

    /// <summary>
    /// Pairs the path stored in a preset with the target paths and the filter sections used for its
    /// recall.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class PathRecallData
    {
        [DataMember(Name = "m_presetDataPath"), ProtoMember(1)]
        private RegularAndRegularity m_presetDataPath;

        [DataMember(Name = "m_targetPaths"), ProtoMember(2)]
        private IReadOnlyList<RegularAndRegularity> m_targetPaths;

        [DataMember(Name = "m_filterSections"), ProtoMember(3)]
        private IReadOnlyList<ProcessingSection> m_filterSections;

        public PathRecallData(RegularAndRegularity presetDataPath,
            IReadOnlyList<RegularAndRegularity> targetPaths,
            IReadOnlyList<ProcessingSection> filterSections)
        {
            // The sections are checked before the targets, so when both are empty the section
            // check runs first. A null collection throws at its Count access.
            PriroraAssert.Assert(filterSections.Count > 0, "One or more sections are needed.");
            PriroraAssert.Assert(targetPaths.Count > 0, "One or more target paths are needed.");

            m_presetDataPath = presetDataPath;
            m_targetPaths = targetPaths;
            m_filterSections = filterSections;
        }

        public PathRecallData()
        {
            m_presetDataPath = new RegularAndRegularity();

            m_targetPaths = new List<RegularAndRegularity>();

            m_filterSections = new List<ProcessingSection>();
        }

        public RegularAndRegularity PresetDataPath => m_presetDataPath;

        public IReadOnlyList<RegularAndRegularity> TargetPaths => m_targetPaths;

        public IReadOnlyList<ProcessingSection> FilterSections => m_filterSections;
    }

    /// <summary>
    /// Prepare-stage arguments that list the valid processing sections. The list is kept by
    /// reference and exposed read-only.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ProcessingSectionsPrepareArgs : PrepareEventArgs
    {
        [DataMember(Name = "m_validSections"), ProtoMember(1)]
        private List<ProcessingSection> m_validSections;

        public ProcessingSectionsPrepareArgs()
        {
            m_validSections = new List<ProcessingSection>();
        }

        public ProcessingSectionsPrepareArgs(List<ProcessingSection> validSections)
        {
            m_validSections = validSections;
        }

        public IReadOnlyList<ProcessingSection> ValidSections => m_validSections;
    }

    [DataContract]
    [ProtoContract]
    public class ProcessingSectionsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Stored as a set, so each duplicate section is kept once. For example, a list of A, A and
        /// B stores two sections.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private HashSet<ProcessingSection> m_processingSections;

        public ProcessingSectionsValueEventArgs()
        {
            m_processingSections = new HashSet<ProcessingSection>();
        }

        public ProcessingSectionsValueEventArgs(List<ProcessingSection> sections)
        {
            // ToHashSet uses the default equality of ProcessingSection and does not keep the order
            // of the source list.
            m_processingSections = sections.ToHashSet();
        }

        /// <summary>
        /// Each access builds a new copy, so changes to the returned set never reach the stored
        /// set, and every access allocates. The list below also comes from the set's enumeration
        /// order, not the order passed to the constructor.
        /// </summary>
        public HashSet<ProcessingSection> ProcessingSectionsSet => m_processingSections.ToHashSet();

        public List<ProcessingSection> ProcessingSections => m_processingSections.ToList();
    }
}
