/*
 * Loads project data with major versions 2 to 4, which is the range CommandResolverMemoryResolver
 * sends here. After the base ExitDisk step, it removes any per-client directory whose name follows
 * the type-plus-index scheme of SplitStream. Each item is wrapped as LoadableBinaryItemData.
 */
using System;
using System.IO;
using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class AssemblyContextMemoryResolver : ImageConverterMemoryResolver
    {
        public AssemblyContextMemoryResolver(WorkElement work, string commandPath, List<ProxyClient> clients, ProjectMetadata metadata)
            : base(work, commandPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            ExitDisk();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData CheckContext(string dataPath, string name, string clientTagName)
        {
            return new LoadableBinaryItemData(dataPath, name, clientTagName);
        }

        protected override string SplitStream(ProxyClientDetails details)
        {
            // A local client always maps to index 0. For example, a local client whose type name
            // is Audio yields "Audio0", and a remote client of type Gui with network index 2
            // yields "Gui2".
            uint networkIndex = details.IsLocal ? 0 : details.NetworkIndex;
            string genericDirPath = $"{details.Type.ToString()}{networkIndex}";
            return genericDirPath;
        }

        private void DeleteLegacyDirectoryNames()
        {
            // Any failure is traced and swallowed, so a directory that cannot be deleted does not
            // stop the rest of the work. A failure does, however, skip the clients that remain in
            // the loop.
            try
            {
                foreach (ProxyClient proxyClient in ProxyClients)
                {
                    string dataDirName = SplitStream(proxyClient.Details);
                    string dataDirPath = Path.Combine(DataPath, dataDirName);

                    if (Directory.Exists(dataDirPath))
                    {
                        urlInstance.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "Deleting {0} because proxy will save an new v5 dir name", dataDirPath);
                        Directory.Delete(dataDirPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                urlInstance.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", e);
            }
        }
    }
}
