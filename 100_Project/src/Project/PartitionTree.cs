using System;
using System.IO;
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using ConnectivityDiscovery;

using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.ProjectLib;

namespace Project
{
    public class PartitionTree:PartitionLoader
    {
        #region Constants
        
        // Object identifiers for member variables
        // Written and read to and from Zip file
        const string currentXmlId = "CurrentXML";           // Primary DAP/MPU Parameter data
        
        // Old Sonnet pre MPU3 Audio Server
        const string legacyBinaryId = "LegacyBin";           // Old Sonnet project for pre MPU3 Audio Server projects
        
        // User-editable notes.
        const string projXmlUserNotes = "ProjXMLUserNotes"; // User Notes for Proj. 
        #endregion

        #region Private Fields

        readonly SeverityTraceSource trcSrc = new SeverityTraceSource("ProjectMetadataReader", System.Diagnostics.SourceLevels.Warning, true, false);

        readonly SerializedObjectZipHelper currentData = new SerializedObjectZipHelper();
        #endregion

        #region Constructors

        public PartitionTree()
        {
            SerializedObjectZipHelper.ObjectData objectData;

            // How to serialize Clients of MPU3
            objectData = new SerializedObjectZipHelper.ObjectData();
            objectData.ObjectId = legacyBinaryId;
            objectData.ObjectType = typeof(ProjectInfo);
            objectData.Serializer = SerializerType.Binary;
            objectData.ZipEntry = "Clients.dat";
            currentData.AddObjectData(objectData);
            
            // How to serialize a combined project that has parameter data as well a Clients data
            objectData = new SerializedObjectZipHelper.ObjectData();
            objectData.ObjectId = currentXmlId;
            objectData.ObjectType = typeof(ProjectMetadata);
            objectData.Serializer = SerializerType.Serializable;
            objectData.ZipEntry = "Info.xml";
            currentData.AddObjectData(objectData);

            // How to serialize User Editable Notes.
            objectData = new SerializedObjectZipHelper.ObjectData();
            objectData.ObjectId = projXmlUserNotes;
            objectData.ObjectType = typeof(ArchiveNotes);
            objectData.Serializer = SerializerType.Serializable;
            objectData.ZipEntry = "Notes.xml";
            currentData.AddObjectData(objectData);
        }
        #endregion
 
        #region Overrides

        public override FileMetadata SortPlugin(string filePath)
        {
            FileMetadata fileMetadata = new FileMetadata();

            try
            {
                // Get metadata from Files in the Zip file, deserialize new format if available
                Dictionary<string, SerializedObjectZipHelper.ObjectData> returnedObjs = currentData.GetObjectsFromZip(filePath);

                // Get Parameter information from Zip. Version 3.0 and higher projects
                if(returnedObjs.ContainsKey(currentXmlId))
                {
                    var metadata = ((ProjectMetadata)returnedObjs[currentXmlId].TheObject);

                    fileMetadata.Model = string.IsNullOrEmpty(metadata.SystemSampleRateStr) ? "Unknown" : metadata.SystemSampleRateStr;
                    fileMetadata.SampleRate = string.IsNullOrEmpty(metadata.SystemSampleRateStr) ? "Unknown" : metadata.SystemSampleRateStr;

                    fileMetadata.SystemInfo = string.IsNullOrEmpty(metadata.SystemInfoStr) ? "Unknown" : metadata.SystemInfoStr;
                    fileMetadata.ModTime = metadata.LastSavedTime.ToString();

                    if(returnedObjs.ContainsKey(projXmlUserNotes))
                    {
                        var metadata1 = ((ArchiveNotes)returnedObjs[projXmlUserNotes].TheObject);
                        fileMetadata.Notes = metadata1.UserEditableNotes;
                    }
                }
                // Get Parameter information from Zip. Pre Version 3.0 Projects
                // Binary serialized plain Clients proj. parameter data
                else if(returnedObjs.ContainsKey(legacyBinaryId))
                {
                    var metadata = ((ProjectInfo)returnedObjs[legacyBinaryId].TheObject);

                    fileMetadata.SystemInfo = ProjectMetadata.MakeSystemInfoStr(metadata.SystemModel.ToString(), SampleRateDisplayNames.ToDisplayName (SampleRate.S48000));
                    fileMetadata.Notes = base.SortPlugin(filePath).Notes;
                    fileMetadata.ModTime = File.GetLastWriteTime(filePath).ToString();
                }
            }
            catch (Exception e)
            {
                trcSrc.TraceEvent(System.Diagnostics.TraceEventType.Error,
                        0,
                        "Problems getting metadata for item {0}: {1}", 
                        filePath, e.Message);
            }

            return fileMetadata;
        }
        #endregion
    }
}
