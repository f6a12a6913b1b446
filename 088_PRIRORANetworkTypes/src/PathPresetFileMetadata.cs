using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// File metadata class which holds specific data for CKBPresets.
    /// Extends FileMetadata which holds basic data and XREF Guid's.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class PathPresetFileMetadata : FileMetadata
    {
        /// <Summary>
        /// As of V2.4 replaced by 'SavedPresetUISectionList'.
        /// </Summary>
        [Obsolete("Superseded by SavedPresetUISectionList")]
        [DataMember]
        [ProtoMember(1)]
        public PresetUISection SavedPresetUISection { get; set; }

        /// <Summary>
        /// Saved path regularity flags that are defined in the Preset.
        /// This does not include any post processing switch states.
        /// </Summary>
        [DataMember]
        [ProtoMember(2)]
        public AssignerRegularity SavedPresetPathRegularity { get; set; }

        /// <summary>
        /// All of the different sections associated with User Interface switch field descriptions.
        /// Previously only one of these was used, however we have since expanded this to add more.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public List<PresetUISection> SavedPresetUISectionList { get; private set; }

        /// <summary>
        /// Default constructor required for serialisation.
        /// </summary>
        public PathPresetFileMetadata() : base()
        {
            // The list is created here so that adding sections works on a new instance; a
            // deserialised message with no sections still starts with this empty list.
            this.SavedPresetUISectionList = new List<PresetUISection>();
        }

        /// <summary>
        /// Add a PresetUISection to the SavedPresetUISectionList.
        /// </summary>
        /// <param name="sectionToAdd">The PresetUISection to add.</param>
        public void AddPresetUISectionToList(PresetUISection sectionToAdd)
        {
            // Duplicates are skipped, so the list keeps at most one of each section as judged by
            // the section's own Equals.
            if (this.SavedPresetUISectionList.Contains(sectionToAdd))
            {
                return;
            }
            this.SavedPresetUISectionList.Add(sectionToAdd);
        }

        /// <summary>
        /// Add multiple PresetUISections to the SavedPresetUISectionList.
        /// </summary>
        /// <param name="sectionsToAdd">The PresetUISections to add.</param>
        public void AddPresetUISectionsToList(IEnumerable<PresetUISection> sectionsToAdd)
        {
            // Each item goes through the single-add method, so duplicates within the input and
            // against the list are dropped; a null sequence throws.
            foreach (PresetUISection sectionToAdd in sectionsToAdd)
            {
                this.AddPresetUISectionToList(sectionToAdd);
            }
        }


        /// <summary>
        /// Returns a string representing the path preset metadata.
        /// </summary>
        /// <returns>Formatted string with all data.</returns>
        public override string ToString()
        {
            // Sections are joined with commas; an empty list leaves a trailing space after the
            // regularity.
            return $"{base.ToString()} {this.SavedPresetPathRegularity} {string.Join(",", this.SavedPresetUISectionList)}";
        }
    }
}
