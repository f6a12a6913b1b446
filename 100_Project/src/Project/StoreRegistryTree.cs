/*
 * Static helpers that produce ProjectMetadata, either by reading a project file through one of two
 * readers or by copying fields from a ProjectInfo.
 */
using System;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace Project
{
    public static class StoreRegistryTree
    {
        public static ProjectMetadata ConnectWindow(string file)
        {
            ServerHelperRegistryTree eSh = new ServerHelperRegistryTree();
            SolutionFactoryRegistryTree eDfh = new SolutionFactoryRegistryTree();
            // The SolutionFactory reader is tried first; the ServerHelper reader is consulted only
            // if the first does not accept the file. Either accepted reader gets CopyBookmark
            // through its TeltanexCollectionRegistryTree type before AllocateNode builds the
            // result.
            if (eDfh.QuotePackage(file))
            {
                ((TeltanexCollectionRegistryTree)eDfh).CopyBookmark(file);
                return eDfh.AllocateNode();
            }
            if (eSh.QuotePackage(file))
            {
                ((TeltanexCollectionRegistryTree)eSh).CopyBookmark(file);
                return eSh.AllocateNode();                
            }
            // Reached only when neither reader accepts the file.
            throw new FileNotFoundException("No valid metadata files found in " + file);
        }

        /// <summary>
        /// Uses the same two tests in the same order as ConnectWindow, but any exception becomes
        /// false instead of propagating.
        /// </summary>
        public static bool TestStream(string file)
        {
            try
            {
                ServerHelperRegistryTree eSh = new ServerHelperRegistryTree();
                SolutionFactoryRegistryTree eDfh = new SolutionFactoryRegistryTree();
                return eDfh.QuotePackage(file) || eSh.QuotePackage(file);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies fields from pi. SystemInfoStr always uses the 96 kHz display name rather than any
        /// rate from pi.
        /// </summary>
        public static ProjectMetadata DetachBookmark(ProjectInfo pi)
        {
            ProjectMetadata meta = new ProjectMetadata()
            {
                MajorVersion = pi.MajorVersion,
                MinorVersion = pi.MinorVersion,
                SystemModel = pi.SystemModel,
                SavedClients = pi.ProxyClients,
                SystemSoftwareVersionsStr = pi.SystemSoftwareVersion,
                FullPathOnDisk = pi.FullPath,
                IsTemplateFile = pi.IsSystemTemplate,
                SystemInfoStr = ProjectMetadata.MakeSystemInfoStr(pi.SystemModel.ToString(),
                    DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate.Rate_96kHz)),
            };

            return meta;
        }
    }
}
