/*
 * Reads archives of major versions 2 to 4, where each client's data sits in a directory named from
 * its component type and network index, with local clients always using index 0. Each file becomes
 * a LoadableBinaryItemData. After all clients are read, the directory computed for each proxy
 * client is deleted, so only the items already in OutputData remain.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Read a version 2.x to 4.x archive
    /// </summary>
    internal class Version4ClientsLoader : ReadClientsDataWorkElement
    {
        public Version4ClientsLoader(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata showMetadata) : base(parent, path, clients, showMetadata)
        {
        }

        protected override void DoTheWork()
        {
            ReadDataForClients();
            // Deletion runs only after every read has finished; a missing-data exception during
            // the read skips it.
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData CreateItemData(String clientTagName, String dirName, String itemName)
        {
            return new LoadableBinaryItemData(clientTagName, dirName, itemName);
        }

        protected override String GetClientDataDirName(ProxyClientDetails details)
        {
            // For example, a local FrontPanel gives "FrontPanel0", and a remote AudioServer with
            // NetworkIndex 3 gives "AudioServer3".
            var networkIndex = details.IsLocal ? 0 : details.NetworkIndex;
            return String.Format("{0}{1}", details.Type.ToString(), networkIndex);
        }

        private void DeleteLegacyDirectoryNames()
        {
            // Get rid of the legacy named data directories
            // Next time the XML metadata is saved, we'll save with the new names
            try
            {
                foreach (ProxyClient client in ProxyClients)
                {
                    var legacyClientDataDirName = GetClientDataDirName(client.Details);

                    var legacyClientDataDirPath = Path.Combine(DataPath, legacyClientDataDirName);

                    if (Directory.Exists(legacyClientDataDirPath))
                    {
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", legacyClientDataDirPath);
                        // Recursive, so the directory goes with all its files.
                        Directory.Delete(legacyClientDataDirPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged and not rethrown, so the load carries on.
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", ex);
            }
        }

        private bool IsClientDataDirName(string dirName)
        {
            return ProxyClients.Any(client => GetClientDataDirName(client.Details).Equals(dirName));
        }
    }
}
