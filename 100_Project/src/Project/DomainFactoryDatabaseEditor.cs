/*
 * Loads archives with major version 2 to 4. DoTheWork rebuilds through the base class, then
 * deletes each client's directory under the old naming so the proxy can save under a new v5 name.
 * Items are created as plain LoadableBinaryItemData.
 */
using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.ProjectLib;

namespace Project
{
    using System.Collections.Generic;

    internal class DomainFactoryDatabaseEditor : StoreInfoDatabaseEditor
    {
        public DomainFactoryDatabaseEditor(WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata metadata)
            : base(parent, dataPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            RebuildPane();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData ExitDomain(string clientTagName, string itemName, string itemFileName)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemFileName);
        }

        protected override string IncreaseAssembly(ProxyClientDetails details)
        {
            // Example: a remote FrontPanel client with network index 3 gives "FrontPanel3". A
            // local FrontPanel client always gives "FrontPanel0", whatever its index.
            uint index = details.IsLocal ? 0 : details.NetworkIndex;

            return details.Type + index.ToString();
        }

        private void DeleteLegacyDirectoryNames()
        {
            // The try wraps the whole loop, so the first failed deletion skips the remaining
            // clients. The error is only logged and never rethrown, so the load still completes.
            try
            {
                foreach (var proxyClient in ProxyClients)
                {
                    string clientTagName = IncreaseAssembly(proxyClient.Details);
                    string legacyDir = Path.Combine(DataPath, clientTagName);
                    if (Directory.Exists(legacyDir))
                    {
                        StoreInfoDatabaseEditor.firstLog.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", legacyDir);
                        Directory.Delete(legacyDir, true);
                    }
                }
            }
            catch (Exception deleteDirException)
            {
                StoreInfoDatabaseEditor.firstLog.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", deleteDirException);
            }
        }
    }
}
