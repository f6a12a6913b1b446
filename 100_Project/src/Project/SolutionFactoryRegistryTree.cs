/*
 * Holds a ProjectMetadata and persists it as a file named Info.xml inside a given folder.
 * ProcessSolution hands Metadata and the combined path to FileSerializableObject.CheckMenuItem.
 * CopyBookmark replaces Metadata with what ExtractBuilder returns for that same path. Both build
 * the path from PublishDockingPane, so that one name governs reading and writing. AllocateNode
 * returns the stored metadata and AttachConfig returns the file name.
 */
using System.IO;

using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    public class SolutionFactoryRegistryTree : ToolboxManagerRegistryTree, TeltanexCollectionRegistryTree
    {
        public SolutionFactoryRegistryTree()
        {
        }

        public ProjectMetadata Metadata { get; set; }

        public override string PublishDockingPane 
        {
            get { return "Info.xml"; }
        }

        public override ProjectMetadata AllocateNode()
        {
            return Metadata;
        }

        /// <summary>
        /// Explicit implementation, callable only through a TeltanexCollectionRegistryTree
        /// reference.
        /// </summary>
        void TeltanexCollectionRegistryTree.ProcessSolution(string folder)
        {
            FileSerializableObject<ProjectMetadata>.CheckMenuItem(Metadata, Path.Combine(folder, PublishDockingPane));
        }

        void TeltanexCollectionRegistryTree.CopyBookmark(string folder)
        {
            // Overwrites any Metadata already held.
            Metadata = FileSerializableObject<ProjectMetadata>.ExtractBuilder(Path.Combine(folder, PublishDockingPane));
        }

        public string AttachConfig()
        {
            return PublishDockingPane;
        }

        public override string ToString()
        {
            // Null Metadata gives an empty string instead of throwing.
            return Metadata == null ? string.Empty : Metadata.ToString();
        }
    }
}
