using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.Diagnostics;


namespace Project
{
    internal class WindowSiteConditionSet : PackageOptionsConditionSet
    {
        public WindowSiteConditionSet(WorkElement parent, string description,
                                     List<ProxyClient> proxyClients,
                                     ProjectMetadata metadata)
                                     : base(parent, description, proxyClients, metadata)
        {
        }

        /// <summary>
        /// Data is read first, then the old per-type folders are removed so the new save does not
        /// leave both layouts.
        /// </summary>
        protected override void DoTheWork()
        {
            EditAssembly();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData ExtractTemplate(string itemName, string itemFileName,
                                                                string clientTagName)
        {
            return new LoadableBinaryItemData(itemName, itemFileName, clientTagName);
        }

        /// <summary>
        /// Local clients always use index 0, e.g. a remote FrontPanel with index 3 gives
        /// "FrontPanel3".
        /// </summary>
        protected override string ExtractDockingPane(ProxyClientDetails details)
        {
            var index = details.IsLocal ? 0 : details.NetworkIndex;
            return $"{details.Type.ToString()}{index}";
        }

        /// <summary>
        /// Failures are logged and swallowed, so a locked folder does not abort the load; folders
        /// after the failing one are left in place.
        /// </summary>
        private void DeleteLegacyDirectoryNames()
        {
            try
            {
                foreach (var proxy in ProxyClients)
                {
                    var dirName = ExtractDockingPane(proxy.Details);
                    var dirPath = Path.Combine(DataPath, dirName);
                    if (Directory.Exists(dirPath))
                    {
                        wrapperAvailable.TraceEvent(TraceEventType.Information,0,"Deleting {0} because proxy will save an new v5 dir name",
                                                     dirPath);
                        // Recursive delete removes the whole old folder and its contents.
                        Directory.Delete(dirPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                wrapperAvailable.TraceEvent(TraceEventType.Error,0,"DeleteLegacyDirectoryNames threw {0}", ex);
            }
        }

        private bool HasProxyWithDirName(string dirName)
        {
            return ProxyClients.Any(proxy => ExtractDockingPane(proxy.Details).Equals(dirName));
        }
    }
}
