/*
 * Reads and writes the legacy binary project metadata file, Clients.dat, as a ProjectInfo, and
 * turns it into the current ProjectMetadata form on request. Loading goes through
 * LegacyMetadataSerializationBinder, so only types a ProjectInfo can hold are built, and the file
 * is deleted once it has been read. The file-system methods are explicit interface
 * implementations, so callers must cast to IPerformsFileSystemOperations, as MetadataUtils does.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class LegacyProjectMetadataWrapper : MetadataWrapper, IPerformsFileSystemOperations
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LegacyProjectMetadataWrapper", SourceLevels.Information);
        private ProjectInfo metadata;

        public ProjectInfo Metadata
        {
            get
            {
                return metadata;
            }
            set
            {
                metadata = value;
            }
        }

        void IPerformsFileSystemOperations.SaveToFileSystem(string path)
        {
            try
            {
                FileSerializableObject<ProjectInfo>.SerializeViaBinaryFormatter(Metadata, Path.Combine(path, FileName));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("Cannot save to file system: {0}", ex));
                throw;
            }
        }

        void IPerformsFileSystemOperations.LoadFromFileSystem(string path)
        {
            path = Path.Combine(path, FileName);
            LegacyMetadataSerializationBinder binder = new LegacyMetadataSerializationBinder();
            Metadata = FileSerializableObject<ProjectInfo>.DeserializeViaBinaryFormatter(path, binder);
            // The delete is reached only after a successful read; afterwards, ExistsInDir for this
            // directory returns false.
            File.Delete(path);
        }

        public string ItemDetails()
        {
            return FileName;
        }

        #region Overrides of MetadataWrapper

        public override string FileName
        {
            get
            {
                return "Clients.dat";
            }
        }

        public override ProjectMetadata GetMetadata()
        {
            // With no loaded data this returns null rather than an empty ProjectMetadata.
            if(Metadata == null)
            {
                return null;
            }
            return MetadataUtils.ReadNewFromLegacy(Metadata);
        }

        #endregion

        public override string ToString()
        {
            return Metadata == null ? string.Empty : Metadata.ToString();
        }
    }
}
