/*
 * Wraps one ProjectMetadata object as a project file named Info.xml, the name returned by
 * DetachMenu and ItemDetails. Through the explicitly implemented IProjectFile interface, it writes
 * Metadata to Info.xml in a given directory, or replaces Metadata with what IncreasePane reads
 * from there. SearchServer returns the same Metadata object. SymbolSet reads it when a command
 * result contains this type.
 */
using System.IO;
using PRIRORA.UtilsLib;
using ProjectLib = PRIRORA.ProjectLib;
using NetworkTypes = PRIRORA.NetworkTypes;
using DirectData = PRIRORA.NetworkTypes.DirectData;
using UtilsLib = PRIRORA.UtilsLib;

namespace Project
{
    public class EmulatorCollectionPaneSite : SymbolCollection, DirectData.IProjectFile
    {
        private ProjectLib.ProjectMetadata metadata;

        /// <summary>
        /// Metadata stays null until it is assigned or loaded, and until then ToString returns an
        /// empty string.
        /// </summary>
        public EmulatorCollectionPaneSite()
        {
        }

        public ProjectLib.ProjectMetadata Metadata
        {
            get
            {
                return this.metadata;
            }
            set
            {
                this.metadata = value;
            }
        }

        public override string DetachMenu
        {
            get
            {
                return "Info.xml";
            }
        }

        public override ProjectLib.ProjectMetadata SearchServer()
        {
            return this.Metadata;
        }

        void DirectData.IProjectFile.SaveToFileSystem(string directory)
        {
            UtilsLib.FileSerializableObject<ProjectLib.ProjectMetadata>.ToggleConnection(this.Metadata, Path.Combine(directory, this.DetachMenu));
        }

        void DirectData.IProjectFile.LoadFromFileSystem(string directory)
        {
            this.Metadata = UtilsLib.FileSerializableObject<ProjectLib.ProjectMetadata>.IncreasePane(Path.Combine(directory, this.DetachMenu));
        }

        public string ItemDetails()
        {
            return this.DetachMenu;
        }

        public override string ToString()
        {
            return this.Metadata == null ? string.Empty : this.Metadata.ToString();
        }
    }
}
