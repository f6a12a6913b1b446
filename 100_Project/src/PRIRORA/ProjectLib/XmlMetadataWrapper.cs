using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// A class that will be responsible for checking metadata within sho files and building the metadata xml file when saving
    /// </summary>
    public class XmlMetadataWrapper : MetadataWrapper, IPerformsFileSystemOperations
    {
        #region Private Fields

        private static readonly SeverityTraceSource Debugger = new SeverityTraceSource(@"XmlMetadataWrapper", SourceLevels.Information);

        private ProjectMetadata metadata;

        #endregion

        #region Public Properties

        /// <summary>
        /// Meta data object for controlling meta data that we cache into the .sho file. 
        /// </summary>
        public ProjectMetadata Metadata
        {
            get => metadata;
            set => metadata = value;
        }

        public override string FileName => @"Info.xml";

        #endregion

        public override ProjectMetadata GetMetadata()
        {
            return Metadata;
        }

        #region Implementation of IPerformsFileSystemOperations

        /// <summary>
        /// Saves the meta data object to the file system. 
        /// </summary>
        /// <param name="dataDirectoryPath">Absolute path of the directory to write the file to.</param>
        void IPerformsFileSystemOperations.SaveToFileSystem(string dataDirectoryPath)
        {
            try
            {
                // Writes Metadata to Info.xml inside the given folder as XML.
                FileSerializableObject<ProjectMetadata>.SerializeViaXmlSerializer(this.Metadata,
                    Path.Combine(dataDirectoryPath, this.FileName), null);
            }
            catch (System.Exception e)
            {
                // Logs the failure, then rethrows so the caller still sees the save fail.
                Debugger.TraceEvent(TraceEventType.Error, 0, $"Cannot save to file system: {e}");
                throw;
            }
        }

        /// <summary>
        /// Read the meta data information from the file. 
        /// </summary>
        /// <param name="dataDirectoryPath">Read the file from this absolute path</param>
        void IPerformsFileSystemOperations.LoadFromFileSystem(string dataDirectoryPath)
        {
            // Replaces Metadata with the contents of Info.xml from the given folder; errors are
            // passed on to the caller.
            this.Metadata =
                FileSerializableObject<ProjectMetadata>.DeserializeViaXmlSerializer(
                    Path.Combine(dataDirectoryPath, this.FileName), null);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Gets the metadata file name. 
        /// </summary>
        /// <returns>Metadata file name</returns>
        public string ItemDetails()
        {
            return FileName;
        }

        #endregion

        /// <summary>
        /// Returns a string representation of this metadata wrapper. 
        /// </summary>
        public override string ToString()
        {
            return this.Metadata == null ? string.Empty : this.Metadata.ToString();
        }
    }
}
