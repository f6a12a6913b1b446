/*
 * Finds and reads the project metadata stored in a directory, preferring the current XML file and
 * falling back to the legacy binary one, and converts legacy ProjectInfo data into
 * ProjectMetadata.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    public static class MetadataUtils
    {
        public static ProjectMetadata LoadMetadataFromDir(string dirPath)
        {
            LegacyProjectMetadataWrapper oldWrapper = new LegacyProjectMetadataWrapper();
            XmlMetadataWrapper newWrapper = new XmlMetadataWrapper();

            // The XML wrapper is checked first, so when both files exist the legacy file is
            // neither read nor deleted.
            if(newWrapper.ExistsInDir(dirPath))
            {
                ((IPerformsFileSystemOperations)newWrapper).LoadFromFileSystem(dirPath);
                return newWrapper.GetMetadata();
            }
 
            if (oldWrapper.ExistsInDir(dirPath))
            {
                ((IPerformsFileSystemOperations)oldWrapper).LoadFromFileSystem(dirPath);
                return oldWrapper.GetMetadata();
            }
            
            throw new System.IO.FileNotFoundException("No valid metadata files found in " + dirPath);
        }

        /// <summary>
        /// Any exception, such as one from a null path passed to Path.Combine, is reported as no
        /// metadata rather than thrown.
        /// </summary>
        public static bool AnyMetadataExistsInDir(string dirPath)
        {
            try
            {
                LegacyProjectMetadataWrapper legacyProjectMetadataWrapper = new LegacyProjectMetadataWrapper();
                XmlMetadataWrapper newWrapper = new XmlMetadataWrapper();
                return newWrapper.ExistsInDir(dirPath) || legacyProjectMetadataWrapper.ExistsInDir(dirPath);
            }
            catch(Exception)
            {
                return false;
            }
        }

        public static ProjectMetadata ReadNewFromLegacy(ProjectInfo legacyData)
        {
            // The legacy format carries no sample rate, so the system info string always uses the
            // display name for 48000 Hz.
            return new ProjectMetadata
            {
                MajorVersion = legacyData.MajorVersion,
                MinorVersion = legacyData.MinorVersion,
                SystemModel = legacyData.SystemModel,
                SavedClients = legacyData.ProxyClients,
                SystemSoftwareVersionsStr = legacyData.SystemSoftwareVersion,
                FullPathOnDisk = legacyData.FullPath,
                IsTemplateFile = legacyData.IsSystemTemplate,
                SystemInfoStr = ProjectMetadata.MakeSystemInfoStr(legacyData.SystemModel.ToString(),
                DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate.Rate48000))
            };
        }
    }
}
