using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Reader whose client folders are named "&lt;Type&gt;&lt;index&gt;" with index 0 for local
    /// clients; after reading it deletes those folders.
    /// </summary>
    class AspectInvokerRegistryTree : EmulatorSiteRegistryTree
    {
        /// <summary>
        ///  ctor
        /// </summary>
        /// <param name="urlList">this WEs parent</param>
        /// <param name="cancelInitialized">Data path for the show</param>
        /// <param name="proxies">List of proxies to read data for.</param>
        /// <param name="parentVersion">The metadata for this show</param>
        public AspectInvokerRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, List<DeviceEventArgsRegistryTree> proxies, ProjectMetadata parentVersion)
            : base(urlList, cancelInitialized, proxies, parentVersion)
        {
        }

        protected override void UncheckReference()
        {
            // The old folders are deleted only after all data is read, because the read uses the
            // same folder names.
            AttachNode();

            JoinComponent();
        }

        protected override BinaryProjectItemData SortNetwork(string tagName, string clientPathName, string parentVersion)
        {
            return new LoadableBinaryItemData(tagName, clientPathName, parentVersion);
        }

        protected override string FindAddin(ProxyClientDetails clientDetails)
        {
            // Local clients always use index 0, so for example a local AUDIO_DEVICE_PROXY maps to
            // "AUDIO_DEVICE_PROXY0".
            var networkIndex = clientDetails.IsLocal ? 0 : clientDetails.NetworkIndex;
            return string.Format("{0}{1}", clientDetails.Type, networkIndex);
        }

        /// <summary>
        /// The path has changed when network index goes to zero after user selects file from new dir and saves. 
        /// 
        /// </summary>
        void JoinComponent()
        {
            // A failed delete is logged and swallowed, so cleanup never fails a load that has
            // already read its data.
            try
            {
                foreach (var proxy in ProxyClients)
                {
                    var dataDirItem = FindAddin(proxy.Details);
                    string filesToLoad = Path.Combine(DataPath, dataDirItem);
                    if (Directory.Exists(filesToLoad))
                    {
                        SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", filesToLoad);
                        Directory.Delete(filesToLoad, true);
                    }
                }

            }
            catch (Exception ex)
            {
                SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", ex);
            }
        }

        bool UncheckSolution(string node)
        {
            return ProxyClients.Any(p => FindAddin(p.Details).Equals(node));
        }
    }
}
